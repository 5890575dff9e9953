/*
 * Declares asynchronous, cancellable creation of a VPC from a model and deletion by id, each
 * returning a boolean.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System.Threading;
    using System.Threading.Tasks;
    
    public interface IVpcOperations
    {
        Task<bool> CreateVpcAsync(IVpc vpc, CancellationToken token);
        Task<bool> DeleteVpcAsync(string vpcId, CancellationToken token);
    }
}
