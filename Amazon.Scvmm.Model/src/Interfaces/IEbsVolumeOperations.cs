/*
 * Region-scoped EBS volume operations: create, attach, detach, delete and list. Each runs as a
 * task with a cancellation token, and UnityInitialization registers one implementation per region
 * under the region's system name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IEbsVolumeOperations
    {
        Task<bool> CreateEbsVolumeAsync(IEbsVolume volume, CancellationToken token);
        Task<bool> AttachEbsVolumeAsync(string instanceId, string volumeId, string device, CancellationToken token);
        Task<bool> DetachEbsVolumeAsync(string instanceId, string volumeId, string device, bool force, CancellationToken token);
        Task<bool> DeleteVolumeAsync(string volumeId, CancellationToken token);
        Task<IEnumerable<IEbsVolume>> GetEbsVolumesAsync(CancellationToken token);
        /// <summary>
        /// This overload lists only the given volume IDs, while the one above takes no IDs.
        /// </summary>
        Task<IEnumerable<IEbsVolume>> GetEbsVolumesAsync(IEnumerable<string> volumeId, CancellationToken token);
    }
}
