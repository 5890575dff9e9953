/*
 * Creates AWS SDK clients: an EC2 client bound to the given region endpoint, and an IAM client
 * that takes no region.
 */
using Amazon.EC2;
using Amazon.IdentityManagement;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IAmazonClientFactory
    {
        IAmazonEC2 CreateAmazonEC2Client(RegionEndpoint regionEndpoint);
        IAmazonIdentityManagementService CreateAmazonIamClient();
    }
}
