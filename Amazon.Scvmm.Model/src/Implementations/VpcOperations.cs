using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Both operations always throw NotSupportedException instead of returning a failed task.
    /// Callers see the exception at the call itself, not when they await the result.
    /// </summary>
    public class VpcOperations : IVpcOperations
    {
        /// <summary>
        /// Creates the vpc asynchronously.
        /// </summary>
        /// <param name="vpc">The vpc.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>True        if the task succeeded; otherwise false        </returns>
        public Task<bool> CreateVpcAsync(IVpc vpc, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deletes the vpc asynchronously.
        /// </summary>
        /// <param name="vpcId">The reference to the VPC to delete.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>True    if the task succeeded; otherwise false</returns>
        public Task<bool> DeleteVpcAsync(string vpcId, CancellationToken token)
        {
            throw new NotSupportedException();
        }
    }
}
