/*
 * Region-scoped operations over EC2 instances, extending IRefreshableCache. They fetch one
 * instance or all of them, start, stop, reboot and terminate batches by ID, create several
 * instances from one configured instance, and refresh status. UnityInitialization registers one
 * implementation per region under the region's system name, and that region's EC2Region receives
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2.Model;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IEC2InstanceOperations : IRefreshableCache
    {
        Task<IEnumerable<IEC2Instance>> GetAllEC2InstancesAsync(CancellationToken cancellationToken);
        Task<IEC2Instance> GetEC2InstanceAsync(string instanceId, CancellationToken cancellationToken);
        Task<IEnumerable<InstanceStateChange>> StartEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken);
        Task<IEnumerable<InstanceStateChange>> StopEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken);
        Task<System.Net.HttpStatusCode> RebootEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken);
        Task<IEnumerable<InstanceStateChange>> TerminateEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken);
        /// <summary>
        /// amount is how many instances to create from instanceConfiguration, and the result and
        /// the OnCreateEC2Instance payload share the same collection type.
        /// </summary>
        Task<IEnumerable<IEC2Instance>> CreateEC2InstancesAsync(IEC2Instance instanceConfiguration, int amount, CancellationToken cancellationToken);
        event EventHandler<IEnumerable<IEC2Instance>> OnCreateEC2Instance;
        Task<string> GetPasswordAsync(string instanceId, string rsaKey, CancellationToken cancellationToken);
        /// <summary>
        /// The Can* checks take instance state names as strings, not instance IDs.
        /// </summary>
        bool CanStart(IEnumerable<string> instanceStates);
        bool CanStop(IEnumerable<string> instanceStates);
        bool CanTerminate(IEnumerable<string> instanceStates);
        bool CanReboot(IEnumerable<string> instanceStates);
        /// <summary>
        /// One overload takes no IDs, and the other takes an explicit list of instance IDs.
        /// </summary>
        Task UpdateInstanceStatusAsync();
        Task UpdateInstanceStatusAsync(List<string> instanceIds);
    }
}
