/*
 * Builds each ILogger the Unity container resolves, backing it with a log4net logger named after
 * the type that requested it, as read from BuildTracking's per-thread stack, or a shared
 * "Amazon.Scvmm" logger when resolved directly.
 */
namespace Amazon.Scvmm.Tools.Utilities.Logging
{
    using log4net;

    using Microsoft.Practices.ObjectBuilder2;
    using Microsoft.Practices.Unity;
    using Microsoft.Practices.Unity.ObjectBuilder;

    /// <summary>Builds each <see cref="ILogger"/> named after the type that asks for it (see <see cref="BuildTracking"/>).</summary>
    public class LogCreation : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // PreCreation runs after BuildTracking's Setup stage, so the requester is already on
            // the stack.
            this.Context.Strategies.AddNew<LoggerStrategy>(UnityBuildStage.PreCreation);
        }

        private class LoggerStrategy : BuilderStrategy
        {
            public override void PreBuildUp(IBuilderContext context)
            {
                if (context.BuildKey.Type == typeof(ILogger))
                {
                    var requester = BuildTracking.Requester;
                    var log = requester != null ? LogManager.GetLogger(requester) : LogManager.GetLogger("Amazon.Scvmm");
                    context.Existing = new Logger(log.Logger);
                    // BuildComplete stops the later strategies, so the container never tries to
                    // construct the interface itself.
                    context.BuildComplete = true;
                }
            }
        }
    }
}
