using System;

using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Base AWS profile. Provides common functionality for AWS SDK and Add-In profiles.
    /// </summary>
    public abstract class SyteRioProfileBase : ISyteRioProfile
    {
        /// <summary>
        /// Create an instance of <see cref="Amazon.Scvmm.Model.Implementations.SyteRioProfileBase">SyteRioProfileBase</see>.
        /// This is a base class to common AWS Profiles.
        /// </summary>
        /// <param name="name">Name to assign to the AWS Profile.</param>
        /// <param name="logger">Instance of <see cref="Amazon.Scvmm.Tools.Utilities.Logging.ILogger">ILogger</see>.</param>
        protected SyteRioProfileBase(string name, ILogger logger)
        {
            // An empty name is rejected as well as null, since the name is the key for the stored
            // SDK profile.
            if (String.IsNullOrEmpty(name)) { throw new ArgumentNullException("name"); }
            if (logger == null) { throw new ArgumentNullException("logger"); }

            Name = name;
            Logger = logger;
        }

        /// <summary>
        /// Return the <see cref="Amazon.Scvmm.Tools.Utilities.Logging.ILogger">ILogger</see> instance.
        /// </summary>
        protected ILogger Logger { get; private set; }

        /// <summary>
        /// Return the name of the Profile.
        /// </summary>
        public string Name { get; private set; }
    }
}
