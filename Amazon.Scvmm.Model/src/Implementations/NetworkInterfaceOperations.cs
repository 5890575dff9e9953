using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// See <see cref="Amazon.Scvmm.Model.Interfaces.INetworkInterfaceOperations"/> for information
    /// </summary>
    public class NetworkInterfaceOperations : INetworkInterfaceOperations
    {
        #region INetworkInterfaceOperations Members

        /// <summary>
        /// Creates the network interface asynchronous.
        /// </summary>
        /// <param name="nic">The nic.</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<bool> CreateNetworkInterfaceAsync(INetworkInterface nic, CancellationToken token)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Attaches the network interface asynchronous.
        /// </summary>
        /// <param name="instanceId">The instance identifier.</param>
        /// <param name="networkInterfaceId">The network interface identifier.</param>
        /// <param name="deviceIndex">Index of the device.</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<bool> AttachNetworkInterfaceAsync(string instanceId, string networkInterfaceId, int deviceIndex, CancellationToken token)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Detaches the network interface asynchronous.
        /// </summary>
        /// <param name="attachmentId">The attachment id.</param>
        /// <param name="force">if set to <c>true</c> force the detach.</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<bool> DetachNetworkInterfaceAsync(string attachmentId, bool force, CancellationToken token)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Deletes the network interface asynchronous.
        /// </summary>
        /// <param name="networkInterfaceId">The network interface id.</param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<bool> DeleteNetworkInterfaceAsync(string networkInterfaceId, CancellationToken token)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the network interfaces.
        /// </summary>
        /// <param name="interfaces">The interfaces.</param>
        /// <returns></returns>
        public IEnumerable<INetworkInterface> GetNetworkInterfaces(List<InstanceNetworkInterface> interfaces)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the network interfaces asynchronous.
        /// </summary>
        /// <param name="token">The <see cref="System.Threading.CancellationToken"/> used to monitor for operation cancellation.</param>
        /// <returns>
        /// The network interfaces.
        /// </returns>
        public Task<IEnumerable<INetworkInterface>> GetNetworkInterfacesAsync(System.Threading.CancellationToken token)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the network interfaces asynchronous.
        /// </summary>
        /// <param name="networkInterfaceIds">The network interface ids.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public Task<IEnumerable<INetworkInterface>> GetNetworkInterfacesAsync(IEnumerable<string> networkInterfaceIds, System.Threading.CancellationToken token)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
