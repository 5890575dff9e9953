/*
 * Network interface operations: create, attach, detach, delete and list, each as a task with a
 * cancellation token. A synchronous method also converts the SDK's InstanceNetworkInterface
 * records into model interfaces. Unlike the volume and instance operations, UnityInitialization
 * registers this once without a region name, and every EC2Region receives that shared
 * registration.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2.Model;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface INetworkInterfaceOperations
    {
        Task<bool> CreateNetworkInterfaceAsync(INetworkInterface nic, CancellationToken token);
        Task<bool> AttachNetworkInterfaceAsync(
            string instanceId,
            string networkInterfaceId,
            int deviceIndex,
            CancellationToken token);
        /// <summary>
        /// Detach identifies the attachment by its attachment ID, not by the interface ID that
        /// attach uses.
        /// </summary>
        Task<bool> DetachNetworkInterfaceAsync(string attachmentId, bool force, CancellationToken token);
        Task<bool> DeleteNetworkInterfaceAsync(string networkInterfaceId, CancellationToken token);

        IEnumerable<INetworkInterface> GetNetworkInterfaces(List<InstanceNetworkInterface> interfaces);
        Task<IEnumerable<INetworkInterface>> GetNetworkInterfacesAsync(CancellationToken token);
        Task<IEnumerable<INetworkInterface>> GetNetworkInterfacesAsync(IEnumerable<string> networkInterfaceIds, CancellationToken token);
    }
}
