/*
 * Describes one EC2 instance as a bindable model, with INotifyPropertyChanged letting views follow
 * changes. Most members are read-only and mirror the instance's description, such as image, type,
 * placement, tags and devices. A few members can be set in place: state, state reason, status,
 * system status, monitoring, DNS names, IP addresses and the source/destination check. Async
 * methods act on this instance itself, covering lifecycle changes, volume and network card
 * attachment, creation, status refresh and password retrieval. Every one of them takes a
 * cancellation token except UpdateStatusAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2;
using Amazon.EC2.Model;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IEC2Instance : INotifyPropertyChanged
    {
        IEnumerable<IEbsVolume> Volumes { get; }
        /// <summary>
        /// Attaching takes the volume ID and a device name, which mirrors
        /// IEbsVolumeOperations.AttachEbsVolumeAsync without the instance ID.
        /// </summary>
        Task<bool> AttachVolumeAsync(string volumeId, string device, CancellationToken token);
        
        /// <summary>
        /// Detaching names the same device and adds a force flag, matching
        /// IEbsVolumeOperations.DetachEbsVolumeAsync without the instance ID.
        /// </summary>
        Task<bool> DetachVolumeAsync(string volumeId, string device, bool force, CancellationToken token);

        bool EbsOptimized { get; }
        string RamDiskId { get; }
        string RootDeviceName { get; }
        DeviceType RootDeviceType { get; }
        int AmiLaunchIndex { get; }
        string ClientToken { get; }
        DateTimeOffset LaunchTime { get; }
        Placement Placement { get; }
        HypervisorType HypervisorType { get; }
        VirtualizationType VirtualizationType { get; }
        string Architecture { get; }
        PlatformValues Platform { get; }
        string KernelId { get; }

        IIamInstanceProfile IamInstanceProfile { get; }

        string ImageId { get; }
        string InstanceId { get; }
        InstanceType InstanceType { get; }
        IReadOnlyDictionary<string, string> Tags { get; }
        string KeyName { get; }
        InstanceState State { get; set; }
        StateReason StateReason { get; set; }
        SummaryStatus Status { get; set; }
        SummaryStatus SystemStatus { get; set; }
        IEnumerable<IInstanceScheduledEvent> ScheduledEvents { get; }

        /// <summary>
        /// ScheduledEvents has no setter, so new events reach the instance only through this
        /// method.
        /// </summary>
        void UpdateScheduledEvents(IEnumerable<IInstanceScheduledEvent> newEvents);

        MonitoringState Monitoring { get; set; }
        IEnumerable<ProductCode> ProductCodes { get; }

        InstanceLifecycleType InstanceLifecycle { get; }
        string SpotInstanceRequestId { get; }

        IEnumerable<INetworkInterface> NetworkInterfaces { get; }

        Task<bool> AttachNetworkCardAsync(string nicId, int deviceIndex, CancellationToken token);
        /// <summary>
        /// The instance-level detach takes the network interface ID, while
        /// INetworkInterfaceOperations.DetachNetworkInterfaceAsync takes an attachment ID instead.
        /// </summary>
        Task<bool> DetachNetworkCardAsync(string networkInterfaceId, bool force, CancellationToken token);

        string PrivateDnsName { get; set; }
        string PrivateIpAddress { get; set; }
        string PublicDnsName { get; set; }
        string PublicIpAddress { get; set; }
        IEnumerable<ISecurityGroup> SecurityGroups { get; }
        bool SourceDestinationCheck { get; set; }
        ISubnet Subnet { get; }
        IVpc Vpc { get; }
        bool EnhancedNetworkingEnabled { get; }

        bool CanStart { get; }
        bool CanStop { get; }
        bool CanTerminate { get; }
        bool CanReboot { get; }

        /// <summary>
        /// Reboot reports only an HTTP status code, while stop, start and terminate return the
        /// resulting InstanceStateChange.
        /// </summary>
        Task<HttpStatusCode> RebootAsync(CancellationToken token);
        Task<InstanceStateChange> StopAsync(CancellationToken token);
        Task<InstanceStateChange> StartAsync(CancellationToken token);
        Task<InstanceStateChange> TerminateAsync(CancellationToken token);

        /// <summary>
        /// An IEC2Instance also serves as the configuration passed to CreateEC2InstancesAsync and
        /// held by IInstanceLaunchConfig.InstanceConfig.
        /// </summary>
        Task<IEC2Instance> CreateAsync(CancellationToken token);

        Task UpdateStatusAsync();

        /// <summary>
        /// Instance-level counterpart of IEC2InstanceOperations.GetPasswordAsync, without the
        /// instance ID argument.
        /// </summary>
        Task<string> GetPasswordAsync(string rsaKey, CancellationToken cancellationToken);
    }
}
