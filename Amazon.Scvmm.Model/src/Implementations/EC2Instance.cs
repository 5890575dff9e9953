/*
 * Wraps an EC2 SDK Instance snapshot in an observable model that the UI can bind to, and routes
 * actions for that instance to the region's operation objects. The constructor copies the values
 * that are set once, then calls UpdateWith, which can be called again later to refresh the
 * changing values through setters that raise PropertyChanged. Related resources (instance profile,
 * volumes, VPC, subnet, security groups and network interfaces) are wrapped in Lazy loaders that
 * capture the snapshot. They are loaded only on first access, some by blocking on async calls.
 * Start, stop, terminate, reboot and create pass the instance ID as a one-element list, and the
 * Can* properties derive the allowed actions from State.Name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Amazon.Scvmm.Tools.Utilities.Logging;

using Amazon.Scvmm.Model.Interfaces;

using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Represents an Amazon EC2 instance.
    /// </summary>
    public class EC2Instance : ObservableObject, IEC2Instance
    {
        /// <summary>
        /// Rebuilt by each UpdateWith call; holds null when the snapshot has no IAM instance
        /// profile.
        /// </summary>
        private Lazy<IIamInstanceProfile> _instanceProfile;
        private IIamPermissions _iamPermisions;
        private ILogger _log;
        private IEC2Region _region;
        private Lazy<IVpc> _vpc;
        private Lazy<IEnumerable<IEbsVolume>> _volumes;
        private Lazy<IEnumerable<INetworkInterface>> _nics;
        /// <summary>
        /// Tag store that UpdateWith fills in; _readOnlyTags is the only view of it that callers
        /// get.
        /// </summary>
        private Dictionary<string, string> _tags;
        private IReadOnlyDictionary<string, string> _readOnlyTags;
        private Lazy<IEnumerable<ISecurityGroup>> _securityGroups;
        private Lazy<ISubnet> _subnet;
        private InstanceState _state;
        private StateReason _stateReason;
        private MonitoringState _monitoringState;
        private String _privateDns;
        private String _privateIp;
        private String _publicDns;
        private String _publicIp;
        private Boolean _sourceDestinationCheck;
        private Boolean _sriovSuport;
        private InstanceType _instanceType;
        private SummaryStatus _status;
        private SummaryStatus _systemStatus;
        /// <summary>
        /// Grows only through UpdateScheduledEvents and is returned as-is by ScheduledEvents.
        /// </summary>
        private List<IInstanceScheduledEvent> _scheduledEvents;

        /// <summary>
        /// Checks the four arguments in order and throws ArgumentNullException naming the first one
        /// that is null, before any state is assigned.
        /// </summary>
        public EC2Instance(ILogger log, IIamPermissions iamPermissions, IEC2Region region, Instance instance)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (iamPermissions == null)
            {
                throw new ArgumentNullException("iamPermissions");
            }

            if (region == null)
            {
                throw new ArgumentNullException("region");
            }

            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            this._log = log;
            this._iamPermisions = iamPermissions;
            this._region = region;

            this.ImageId = instance.ImageId;
            this.InstanceId = instance.InstanceId;
            this.EbsOptimized = instance.EbsOptimized;
            this.RamDiskId = instance.RamdiskId;
            this.RootDeviceName = instance.RootDeviceName;
            this.RootDeviceType = instance.RootDeviceType;
            this.AmiLaunchIndex = instance.AmiLaunchIndex;
            this.ClientToken = instance.ClientToken;
            this.LaunchTime = CallHelper.SDKDateTimeToOffset(instance.LaunchTime);
            this.Placement = instance.Placement;
            this.HypervisorType = instance.Hypervisor;
            this.VirtualizationType = instance.VirtualizationType;
            this.Architecture = instance.Architecture;
            this.Platform = instance.Platform;
            this.KernelId = instance.KernelId;
            this.KeyName = instance.KeyName;
            this.ProductCodes = instance.ProductCodes;
            this.SpotInstanceRequestId = instance.SpotInstanceRequestId;
            this.InstanceLifecycle = instance.InstanceLifecycle;
            // _tags, its read-only wrapper and the event list must exist before UpdateWith runs at
            // the end, because UpdateWith writes into _tags.
            this._tags = new Dictionary<string, string>();
            // ReadOnlyDictionary is a live view over _tags, so tags merged by later UpdateWith
            // calls show through Tags without a new wrapper being created.
            this._readOnlyTags = new ReadOnlyDictionary<string, string>(this._tags);
            this._scheduledEvents = new List<IInstanceScheduledEvent>();

            // Sets the changing state, including tags, state, addresses and the lazy loaders,
            // through the same path that later refreshes use.
            this.UpdateWith(instance);
        }

        /// <summary>
        /// Updates the instance object with the information from the ec2 instance object.
        /// </summary>
        /// <param name="instance">ec2 instance to read from</param>
        internal void UpdateWith(Instance instance)
        {
            // A snapshot without a profile gets a loader that returns null, so IamInstanceProfile
            // reads null instead of calling IAM.
            if (instance.IamInstanceProfile == null)
            {
                _instanceProfile = new Lazy<IIamInstanceProfile>(() =>
                {
                    return null;
                });
            }
            else
            {
                this._instanceProfile = new Lazy<IIamInstanceProfile>(() =>
                {
                    // Runs on first read of IamInstanceProfile and blocks that thread until IAM
                    // answers, with no way to cancel the call. A failed task surfaces from Wait as
                    // an AggregateException.
                    Task<IIamInstanceProfile> getInstanceProfile = this._iamPermisions.GetInstanceProfileAsync(instance.IamInstanceProfile.Id, CancellationToken.None);
                    getInstanceProfile.Wait();
                    return getInstanceProfile.Result;
                });
            }
            this.InstanceType = instance.InstanceType;

            // Tags are merged: keys in the snapshot are added or overwritten, keys missing from it
            // stay in _tags, and no PropertyChanged is raised for Tags.
            if (instance.Tags != null)
            {
                foreach (var t in instance.Tags)
                {
                    this._tags[t.Key] = t.Value;
                }
            }

            // The State and StateReason setters replace the value only when the Code differs or
            // nothing is stored yet. A snapshot with a null State leaves a stored state unchanged.
            this.State = instance.State;
            this.StateReason = instance.StateReason;

            // When the snapshot has no Monitoring data, the previous Monitoring value is kept.
            if (instance.Monitoring != null)
            {
                this.Monitoring = instance.Monitoring.State;
            }

            this.PrivateDnsName = instance.PrivateDnsName;
            this.PrivateIpAddress = instance.PrivateIpAddress;
            this.PublicDnsName = instance.PublicDnsName;
            this.PublicIpAddress = instance.PublicIpAddress;
            this.SourceDestinationCheck = instance.SourceDestCheck;
            // EC2 reports "simple" when SR-IOV enhanced networking is on; null or anything else
            // means off.
            this.EnhancedNetworkingEnabled = string.Equals(instance.SriovNetSupport, "simple", StringComparison.OrdinalIgnoreCase);
            // Every UpdateWith call replaces these five loaders, so values cached from an older
            // snapshot are dropped and the next read loads again from this instance object.
            this._volumes = new Lazy<IEnumerable<IEbsVolume>>(() =>
            {
                return LoadVolumes(instance.BlockDeviceMappings);
            });
            this._vpc = new Lazy<IVpc>(() =>
            {
                return LoadVpc(instance.VpcId);
            });
            this._securityGroups = new Lazy<IEnumerable<ISecurityGroup>>(() =>
            {
                return LoadGroups(instance.SecurityGroups);
            });
            // Reading Subnet also forces the VPC loader, because LoadSubnet passes this.Vpc to the
            // Subnet it builds.
            this._subnet = new Lazy<ISubnet>(() =>
            {
                return LoadSubnet(instance.SubnetId);
            });
            this._nics = new Lazy<IEnumerable<INetworkInterface>>(() =>
            {
                return LoadNics(instance.NetworkInterfaces);
            });

        }

        /// <summary>
        /// A null or empty VPC ID maps to the shared Vpc.Classic object instead of a new Vpc.
        /// </summary>
        private IVpc LoadVpc(String vpcId)
        {
            if (!String.IsNullOrEmpty(vpcId))
            {
                return new Vpc(vpcId);
            }

            return Implementations.Vpc.Classic;
        }

        /// <summary>
        /// Returns a deferred Select, so each enumeration of NetworkInterfaces builds new
        /// NetworkInterface objects even though the Lazy caches the sequence. A null list yields an
        /// empty list.
        /// </summary>
        private IEnumerable<INetworkInterface> LoadNics(List<InstanceNetworkInterface> list)
        {
            if (list != null)
            {

                return list.Select(inic => new NetworkInterface(inic));
            }

            return new List<INetworkInterface>();
        }

        /// <summary>
        /// With a VPC-backed subnet ID the Subnet is tied to this instance's Vpc; a null or empty
        /// ID yields the shared Subnet.Classic.
        /// </summary>
        private ISubnet LoadSubnet(String subnetId)
        {
            if (!String.IsNullOrEmpty(subnetId))
            {
                return new Subnet(subnetId, this.Vpc);
            }

            return Implementations.Subnet.Classic;
        }

        /// <summary>
        /// Deferred like LoadNics: each enumeration creates new SecurityGroup objects bound to
        /// this.Vpc, which forces the VPC loader on first use.
        /// </summary>
        private IEnumerable<ISecurityGroup> LoadGroups(List<GroupIdentifier> groups)
        {
            if (groups != null)
            {
                return groups.Select(g => new SecurityGroup(g, this.Vpc));
            }
            return new List<ISecurityGroup>();
        }

        private IEnumerable<IEbsVolume> LoadVolumes(List<InstanceBlockDeviceMapping> attachments)
        {
            // Returns an empty list without calling the region when there are no mappings, so no
            // request is made for instances without block devices.
            if (attachments == null || attachments.Count == 0)
            {
                return new List<IEbsVolume>();
            }
            // Collects each mapping's EBS volume ID into a deferred sequence that the volume
            // operation enumerates.
            var ids = attachments.Select(map => map.Ebs.VolumeId);
            // Blocks the reading thread on the region lookup with no cancellation; a failure comes
            // out of Wait as an AggregateException.
            var response = _region.EbsVolumeOperations.GetEbsVolumesAsync(ids, CancellationToken.None);
            response.Wait();
            return response.Result;
        }

        ///<inheritdoc />
        public IEnumerable<IEbsVolume> Volumes
        {
            get
            {
                // The first read runs LoadVolumes and can block on a network call, while later
                // reads return the cached result until UpdateWith replaces the loader.
                return this._volumes.Value;
            }
        }

        ///<inheritdoc />
        public Task<bool> AttachVolumeAsync(String volumeId, String device, CancellationToken token)
        {
            // Hands the attach to the region's volume operations, keyed by this instance's ID;
            // Volumes is not refreshed here.
            return this._region.EbsVolumeOperations.AttachEbsVolumeAsync(this.InstanceId, volumeId, device, token);
        }

        ///<inheritdoc />
        public Task<bool> DetachVolumeAsync(String volumeId, String device, bool force, CancellationToken token)
        {
            // Same as AttachVolumeAsync, with force passed through to the region's detach call.
            return this._region.EbsVolumeOperations.DetachEbsVolumeAsync(this.InstanceId, volumeId, device, force, token);
        }

        /// <summary>
        /// Gets a value indicating that this instance is optimized for EBS I/O.
        /// </summary>
        public Boolean EbsOptimized
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the ID of the RAM disk image associated with this instance.
        /// </summary>
        public string RamDiskId
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the name of the root device volume.
        /// </summary>
        public String RootDeviceName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the root device type used by the instance.
        /// </summary>
        public DeviceType RootDeviceType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the index of this instance in a single launch group.
        /// </summary>
        public int AmiLaunchIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the idempotent ID provided by the caller at launch of this instance.
        /// </summary>
        public String ClientToken
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the date and time that this instance was launched.
        /// </summary>
        public DateTimeOffset LaunchTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the location of this instance.
        /// </summary>
        public Placement Placement
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the hypervisor type of the instance.
        /// </summary>
        public HypervisorType HypervisorType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of virtualization of the instance.
        /// </summary>
        public VirtualizationType VirtualizationType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the architecture of this instance.
        /// </summary>
        public String Architecture
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating the platform this instance runs on.
        /// </summary>
        public PlatformValues Platform
        {
            get;
            private set;
        }

        /// <summary>
        ///  Gets the ID of the kernel associated with this instance.
        /// </summary>
        public String KernelId
        {
            get;
            private set;
        }

        #region IIamObject interface
        ///<inheritdoc />
        public IIamInstanceProfile IamInstanceProfile
        {
            get
            {
                // The first read may block on the IAM call set up in UpdateWith; later reads
                // return the cached profile or null.
                return this._instanceProfile.Value;
            }
        }
        #endregion

        #region IEC2Object interface
        ///<inheritdoc />
        public String ImageId
        {
            get;
            private set;
        }

        ///<inheritdoc />
        public String InstanceId
        {
            get;
            private set;
        }

        ///<inheritdoc />
        public InstanceType InstanceType
        {
            get
            {
                return this._instanceType;
            }

            private set
            {
                // MvvmLight's Set stores the value and raises PropertyChanged only when it differs
                // from the current one. The other Set-based properties below work the same way.
                Set(() => InstanceType, ref _instanceType, value);
            }
        }

        ///<inheritdoc />
        public IReadOnlyDictionary<String, String> Tags
        {
            get
            {
                return this._readOnlyTags;
            }
        }

        ///<inheritdoc />
        public InstanceState State
        {
            get
            {
                return this._state;
            }

            set
            {
                // Changes are detected by Code alone. A new value with the same Code but another
                // Name is ignored, and null is accepted only while nothing is stored.
                if (_state == null || (value != null && !this._state.Code.Equals(value.Code)))
                {
                    this._state = value;
                    RaisePropertyChanged(() => this.State);
                }
            }
        }

        ///<inheritdoc />
        public StateReason StateReason
        {
            get
            {
                return this._stateReason;
            }
            set
            {
                // Same rule as State: only a different Code, or a first value, replaces the stored
                // reason and raises PropertyChanged.
                if (this._stateReason == null || (value != null && !this._stateReason.Code.Equals(value.Code)))
                {
                    this._stateReason = value;
                    RaisePropertyChanged(() => this.StateReason);
                }
            }
        }

        /// <summary>
        /// Gets or sets the status checks run by AWS.
        /// </summary>
        public SummaryStatus Status
        {
            get
            {
                return this._status;
            }

            // UpdateWith never sets Status or SystemStatus, so they keep the last value assigned
            // from outside this class.
            set
            {
                Set(() => Status, ref _status, value);
            }
        }

        /// <summary>
        /// Gets or sets the network status check run by AWS.
        /// </summary>
        public SummaryStatus SystemStatus
        {
            get
            {
                return this._systemStatus;
            }
            set
            {
                Set(() => SystemStatus, ref _systemStatus, value);
            }
        }

        ///<inheritdoc />
        public IEnumerable<IInstanceScheduledEvent> ScheduledEvents
        {
            get
            {
                return this._scheduledEvents;
            }
        }

        /// <summary>
        /// Updates the scheduled events with new events.
        /// </summary>
        /// <param name="newEvents">New events to add</param>
        public void UpdateScheduledEvents(IEnumerable<IInstanceScheduledEvent> newEvents)
        {
            // Tracks whether anything was added, so at most one PropertyChanged is raised per call
            // however many events arrive.
            var update = false;

            foreach (var evt in newEvents)
            {
                // Contains uses the events' own equality, so an event already present is skipped.
                // Events missing from newEvents are never removed.
                if (!this._scheduledEvents.Contains(evt))
                {
                    this._scheduledEvents.Add(evt);
                    update = true;
                }
            }
            if (update)
            {
                this.RaisePropertyChanged(() => ScheduledEvents);
            }
        }

        /// <summary>
        /// Gets the name of the key pair
        /// </summary>
        public String KeyName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether monitoring is enabled.
        /// </summary>
        public MonitoringState Monitoring
        {
            get
            {
                return this._monitoringState;
            }
            set
            {
                Set(() => Monitoring, ref _monitoringState, value);
            }
        }

        /// <summary>
        /// Gets the product codes attached to this instance, if applicable.
        /// </summary>
        public IEnumerable<ProductCode> ProductCodes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the instance lifecycle, whether this is a Spot Instance or a Scheduled Instance
        /// </summary>
        public InstanceLifecycleType InstanceLifecycle
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Spot Instance request ID of the Amazon EC2 instance it it was launched as a spot instance or blank.
        /// </summary>
        public String SpotInstanceRequestId
        {
            get;
            private set;
        }
        #endregion

        #region IEC2NetworkObject
        ///<inheritdoc />
        public String PrivateDnsName
        {
            get
            {
                return this._privateDns;
            }

            set
            {
                Set(() => PrivateDnsName, ref this._privateDns, value);
            }
        }

        ///<inheritdoc />
        public String PrivateIpAddress
        {
            get
            {
                return this._privateIp;
            }
            set
            {
                Set(() => PrivateIpAddress, ref this._privateIp, value);
            }
        }

        ///<inheritdoc />
        public String PublicDnsName
        {
            get
            {
                return this._publicDns;
            }
            set
            {
                Set(() => PublicDnsName, ref this._publicDns, value);
            }
        }

        ///<inheritdoc />
        public String PublicIpAddress
        {
            get
            {
                return this._publicIp;
            }
            set
            {
                Set(() => PublicIpAddress, ref this._publicIp, value);
            }
        }

        ///<inheritdoc />
        public Boolean SourceDestinationCheck
        {
            get
            {
                return this._sourceDestinationCheck;
            }
            set
            {
                Set(() => SourceDestinationCheck, ref this._sourceDestinationCheck, value);
            }
        }

        ///<inheritdoc />
        public Boolean EnhancedNetworkingEnabled
        {
            get
            {
                return this._sriovSuport;
            }
            set
            {
                Set(() => EnhancedNetworkingEnabled, ref this._sriovSuport, value);
            }
        }
        #endregion
        #region IEC2NetworkObject2
        ///<inheritdoc />
        public IEnumerable<ISecurityGroup> SecurityGroups
        {
            get
            {
                // Enumerating the result calls LoadGroups' Select again each time, producing fresh
                // SecurityGroup objects.
                return this._securityGroups.Value;
            }
        }

        ///<inheritdoc />
        public ISubnet Subnet
        {
            get
            {
                // The first read builds the subnet and, through LoadSubnet, the VPC as well.
                return this._subnet.Value;
            }
        }

        ///<inheritdoc />
        public IVpc Vpc
        {
            get
            {
                return this._vpc.Value;
            }
        }

        ///<inheritdoc />
        public IEnumerable<INetworkInterface> NetworkInterfaces
        {
            get
            {
                // The cached sequence is a deferred Select when NIC data existed, so each
                // enumeration yields new wrapper objects.
                return this._nics.Value;
            }
        }
        #endregion

        #region INetworkObject interface

        ///<inheritdoc />
        public Task<bool> AttachNetworkCardAsync(String nicId, Int32 deviceIndex, CancellationToken token)
        {
            return this._region.NetworkInterfaceOperations.AttachNetworkInterfaceAsync(this.InstanceId, nicId, deviceIndex, token);
        }

        ///<inheritdoc />
        public Task<bool> DetachNetworkCardAsync(String networkInterfaceId, Boolean force, CancellationToken token)
        {
            // Only the interface ID goes to the region call; this instance's ID is not passed.
            return this._region.NetworkInterfaceOperations.DetachNetworkInterfaceAsync(networkInterfaceId, force, token);
        }

        #endregion


        #region IEC2Operations interface

        ///<inheritdoc />
        public Task<InstanceStateChange> StopAsync(CancellationToken token)
        {
            // RunSingleOperation supplies the one-element ID list and takes the first state change
            // from the batch result.
            return RunSingleOperation<InstanceStateChange>((id) => this._region.EC2InstanceOperations.StopEC2InstancesAsync(id, token));
        }

        ///<inheritdoc />
        public Task<InstanceStateChange> StartAsync(CancellationToken token)
        {
            return RunSingleOperation<InstanceStateChange>((id) => this._region.EC2InstanceOperations.StartEC2InstancesAsync(id, token));
        }

        ///<inheritdoc />
        public Task<InstanceStateChange> TerminateAsync(CancellationToken token)
        {
            return RunSingleOperation((id) =>
            {
                return this._region.EC2InstanceOperations.TerminateEC2InstancesAsync(id, token);
            });
        }

        ///<inheritdoc />
        public async Task<HttpStatusCode> RebootAsync(CancellationToken token)
        {
            // Builds the one-element list directly instead of using RunSingleOperation, because
            // the reboot call returns an HTTP status code and not a sequence.
            var list = new List<string>(1);
            list.Add(this.InstanceId);
            return await this._region.EC2InstanceOperations.RebootEC2InstancesAsync(list, token);
        }

        ///<inheritdoc />
        public Task<IEC2Instance> CreateAsync(CancellationToken token)
        {
            // The lambda ignores the ID list, passes this object as the launch description with a
            // count of 1, and uses CancellationToken.None in place of token; the first created
            // instance is returned.
            return this.RunSingleOperation<IEC2Instance>(id =>
                this._region.EC2InstanceOperations.CreateEC2InstancesAsync(this, 1, CancellationToken.None));
        }
        #endregion

        ///<inheritdoc />
        public Task<String> GetPasswordAsync(String rsaKey, CancellationToken cancellationToken)
        {
            return this._region.EC2InstanceOperations.GetPasswordAsync(this.InstanceId, rsaKey, cancellationToken);
        }

        ///<inheritdoc />
        public Task UpdateStatusAsync()
        {
            // Sends only this instance's ID to the region's status update and returns the task
            // without reading its result here.
            return this._region.EC2InstanceOperations.UpdateInstanceStatusAsync(new List<string> { this.InstanceId });
        }

        /// <summary>
        /// Adapts the region's batch operations to a single instance. It wraps InstanceId in a
        /// one-element list, awaits the operation and returns the first element of the result.
        /// </summary>
        private async Task<T> RunSingleOperation<T>(Func<IEnumerable<String>, Task<IEnumerable<T>>> operation)
        {
            var list = new List<string>(1);
            list.Add(this.InstanceId);
            var result = await operation(list);
            // The loop returns on the first element. An empty result falls through to default(T),
            // which is null for the reference types used here.
            foreach (var i in result)
            {
                return i;
            }
            return default(T);
        }

        ///<inheritdoc />
        public bool CanStart
        {
            get
            {
                // The ConstantClass cast makes Equals compare the SDK constants, so only the
                // Stopped state allows a start.
                var stopped = ((ConstantClass)this.State.Name).Equals(InstanceStateName.Stopped);
                return stopped;
            }
        }

        ///<inheritdoc />
        public bool CanStop
        {
            get
            {
                var running = ((ConstantClass)this.State.Name).Equals(InstanceStateName.Running);
                // Stopping needs a running instance whose root device is not instance-store, so an
                // instance-store root makes CanStop false even while running.
                var ebsRoot = (ConstantClass)this.RootDeviceType != (ConstantClass)DeviceType.InstanceStore;
                return running && ebsRoot;
            }
        }

        ///<inheritdoc />
        public bool CanTerminate
        {
            get
            {
                // Only Running or Stopped allow terminate; any other state name, such as pending
                // or stopping, gives false.
                var running = ((ConstantClass)this.State.Name).Equals(InstanceStateName.Running);
                var stopped = ((ConstantClass)this.State.Name).Equals(InstanceStateName.Stopped);
                return running || stopped;
            }
        }

        ///<inheritdoc />
        public bool CanReboot
        {
            get
            {

                // Reboot is offered only while the state name equals Running.
                var running = ((ConstantClass)this.State.Name).Equals(InstanceStateName.Running);
                return running;
            }
        }

    }
}
