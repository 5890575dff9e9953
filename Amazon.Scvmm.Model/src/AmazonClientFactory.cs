/*
 * Builds AWS EC2 and IAM service clients from the credentials returned by the injected credentials
 * manager. Both creation methods share one pattern. They fetch credentials, append the add-in tag
 * to the SDK's default user agent, and call the SDK client factory. If the credentials manager
 * returns null credentials, they return null rather than a client. A missing SDK profile is logged
 * and rethrown unchanged. Any other failure is logged as fatal and rethrown wrapped in
 * Ec2AddInException, so callers see at most these two exception types from the factory itself.
 */
using System;
using System.Globalization;
using Amazon.EC2;
using Amazon.IdentityManagement;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Runtime;

namespace Amazon.Scvmm.Model
{
    public class AmazonClientFactory : IAmazonClientFactory
    {
        /// <summary>
        /// Appended after a space to the SDK's own user agent string, so requests from the add-in
        /// are identifiable while keeping the SDK's default text.
        /// </summary>
        private const string UserAgentTag = "EC2-SCVMM/1.0";

        private IAwsCredentialsManager _awsCredentialManager;
        private ILogger _log;

        public AmazonClientFactory(IAwsCredentialsManager credManager, ILogger log)
        {
            if (credManager == null)
            {
                throw new ArgumentNullException("credManager");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            _log = log;
            _awsCredentialManager = credManager;
        }
        
        /// <summary>
        /// Returns null, not a client, when the credentials manager yields no credentials; callers
        /// must check for that.
        /// </summary>
        public IAmazonEC2 CreateAmazonEC2Client(RegionEndpoint regionEndpoint)
        {
            if (regionEndpoint == null)
            {
                throw new ArgumentNullException("regionEndpoint");
            }

            IAmazonEC2 ec2Client = null;
            try
            {
                var credentials = _awsCredentialManager.GetCredentials();
                if (credentials != null)
                {
                    var configuration = new AmazonEC2Config { RegionEndpoint = regionEndpoint };
                    // Reads the config's default UserAgent before overwriting it, so the result is
                    // "<sdk default> EC2-SCVMM/1.0" rather than the tag alone.
                    configuration.UserAgent = string.Format(CultureInfo.InvariantCulture, "{0} {1}", configuration.UserAgent, UserAgentTag);
                    ec2Client = Amazon.AWSClientFactory.CreateAmazonEC2Client(credentials, configuration);
                }
            }
            catch (InvalidSdkProfileException e)
            {
                _log.ErrorFormat(CultureInfo.InvariantCulture, "Could not create an EC2 client, the SDK profile '{0}' does not exist", e.ProfileName);
                throw;
            }
            catch (Exception e)
            {
                string errorMessage = "Could not instantiate AWS Client";
                _log.Fatal(errorMessage, e);
                throw new Ec2AddInException(errorMessage, e);
            }

            return ec2Client;
        }

        /// <summary>
        /// Unlike the EC2 client, no region endpoint is set on this configuration, so the SDK's own
        /// endpoint selection applies.
        /// </summary>
        public IAmazonIdentityManagementService CreateAmazonIamClient()
        {
            IAmazonIdentityManagementService iamClient = null;
            try
            {
                var credentials = _awsCredentialManager.GetCredentials();
                if (credentials != null)
                {
                    var configuration = new AmazonIdentityManagementServiceConfig();
                    configuration.UserAgent = string.Format(CultureInfo.InvariantCulture, "{0} {1}", configuration.UserAgent, UserAgentTag);
                    iamClient = Amazon.AWSClientFactory.CreateAmazonIdentityManagementServiceClient(credentials,configuration);
                }
            }
            catch (InvalidSdkProfileException e)
            {
                _log.ErrorFormat(CultureInfo.InvariantCulture, "Could not create an IAM client, the SDK profile '{0}' does not exist", e.ProfileName);
                throw;
            }
            catch (Exception e)
            {
                string errorMessage = "Could not instantiate AWS Client";
                _log.Fatal(errorMessage, e);
                throw new Ec2AddInException(errorMessage, e);
            }

            return iamClient;
        }
    }
}
