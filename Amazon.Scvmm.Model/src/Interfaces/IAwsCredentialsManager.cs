/*
 * Supplies the AWS SDK credentials used for service calls.
 */
using Amazon.Runtime;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IAwsCredentialsManager
    {
        AWSCredentials GetCredentials();
    }
}
