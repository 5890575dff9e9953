using System;
using System.Globalization;

using Amazon.Runtime;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Util;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// This is an implementation of <see cref="Amazon.Scvmm.Model.Interfaces.IAwsCredentialsManager">IAwsCredentialsManager</see>.
    /// It reads a profile which is stored within the AWS SDK, then returns those credentials to the caller.
    /// </summary>
    public class SyteRioStoreCredentialsManager : IAwsCredentialsManager
    {
        private ILogger _log;
        private ISyteRioProfile _profile;

        /// <summary>
        /// Generate an instance of <see cref="Amazon.Scvmm.Model.Implementations.SyteRioStoreCredentialsManager">SyteRioStoreCredentialsManager</see>.
        /// </summary>
        /// <param name="log">Instance of <see cref="Amazon.Scvmm.Tools.Utilities.Logging.ILogger">ILogger</see>.</param>
        /// <param name="profile">Instance of <see cref="Amazon.Scvmm.Model.Interfaces.ISyteRioProfile">ISyteRioProfile</see>.</param>
        public SyteRioStoreCredentialsManager(ILogger log, ISyteRioProfile profile)
        {
            // Both arguments are required; the profile name is logged at once so the chosen
            // profile shows up in debug output.
            if (log == null) { throw new ArgumentNullException("log"); }
            if (profile == null) { throw new ArgumentNullException("profile"); }

            _log = log;
            _profile = profile;

            _log.DebugFormat(CultureInfo.InvariantCulture, "Using the AWS SDK profile '{0}'", _profile.Name);
        }

        /// <summary>
        /// Return the credentials for the profile.
        /// </summary>
        /// <returns>Instance of <see cref="Amazon.Runtime.AWSCredentials">AWSCredentials</see>.
        /// </returns>
        public AWSCredentials GetCredentials()
        {
            // The profile is read from the SDK store on every call, so credentials changed in the
            // store are picked up without a restart.
            AWSCredentials creds;

            // A missing profile throws InvalidSdkProfileException; AwsRegions catches this and
            // treats it as the normal state before credentials are set.
            if (!ProfileManager.TryGetAWSCredentials(_profile.Name, out creds))
            {
                string msg = String.Format(CultureInfo.InvariantCulture,
                    "The SDK profile '{0}' does not exist",
                    _profile.Name);

                throw new InvalidSdkProfileException(_profile.Name, msg);
            }

            return creds;
        }
    }
}
