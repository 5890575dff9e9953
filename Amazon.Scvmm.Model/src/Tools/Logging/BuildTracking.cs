namespace Amazon.Scvmm.Tools.Utilities.Logging
{
    using System;
    using System.Collections.Generic;

    using Microsoft.Practices.ObjectBuilder2;
    using Microsoft.Practices.Unity;
    using Microsoft.Practices.Unity.ObjectBuilder;

    /// <summary>Keeps, per thread, the types the container is building, so that a dependency knows who asks for it.</summary>
    public class BuildTracking : UnityContainerExtension
    {
        [ThreadStatic]
        private static Stack<Type> building;

        /// <summary>The type that asked for the one being built now, or null at the top of a resolve.</summary>
        public static Type Requester
        {
            get { return building != null && building.Count > 1 ? building.ToArray()[1] : null; }
        }

        protected override void Initialize()
        {
            this.Context.Strategies.AddNew<TrackingStrategy>(UnityBuildStage.Setup);
        }

        private class TrackingStrategy : BuilderStrategy
        {
            public override void PreBuildUp(IBuilderContext context)
            {
                if (building == null)
                {
                    building = new Stack<Type>();
                }

                building.Push(context.BuildKey.Type);
            }

            public override void PostBuildUp(IBuilderContext context)
            {
                building.Pop();
            }
        }
    }
}
