using System;
using System.Reflection;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations.Updates
{
    /// <summary>
    /// Provides a version number that represents the version of this add-in.
    /// </summary>
    public class Ec2ModelVersionProvider : IAddinVersionProvider
    {
        /// <summary>
        /// Lazily evaluated member that contains the EC2 Version number.
        /// </summary>
        private Lazy<Version> addinVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="Ec2ModelVersionProvider"/> class,
        /// using the specified logger.
        /// </summary>
        /// <param name="logger">An object used to log messages.</param>
        public Ec2ModelVersionProvider(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            Logger = logger;
            // The assembly version is read only once, on the first access to AddinVersion. The
            // default Lazy mode is thread-safe, so concurrent first reads see the same value.
            addinVersion = new Lazy<Version>(GetAddinVersion);
        }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// An object used to log messages.
        /// </value>
        protected ILogger Logger { get; private set; }

        /// <summary>
        /// Gets the version of the currently executing add-in package.
        /// </summary>
        /// <value>
        /// The EC2 Add-in version.
        /// </value>
        public Version AddinVersion
        {
            get { return this.addinVersion.Value; }
        }

        /// <summary>
        /// Gets the version of the add-in.
        /// </summary>
        /// <returns>The version of the assembly that contains this type.</returns>
        private Version GetAddinVersion()
        {
            // The version is taken from the assembly that contains this type, not from the entry
            // assembly. If the host process has a different version, this still reports the
            // add-in's own version.
            Assembly assembly = Assembly.GetAssembly(typeof(Ec2ModelVersionProvider));
            AssemblyName name = assembly.GetName();
            Version version = name.Version;

            return version;
        }
    }
}
