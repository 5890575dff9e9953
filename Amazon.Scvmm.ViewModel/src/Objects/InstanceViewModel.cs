/*
 * Wraps an IEC2Instance for display and exposes its fields to UI panels as strings, booleans and
 * sequences. Where the shown code checks for a null nested value, it returns string.Empty instead,
 * or the "none" resource for the IAM profile. Security group names, network interface ids, tags
 * and the Name tag are computed once on first read through Lazy and then cached for the object's
 * lifetime. Property changes raised by the instance are re-raised under the same name, and
 * ChecksPassed is raised as well when a status changes. Dispose detaches that handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2;
using Amazon.Runtime;
using Amazon.Scvmm.Model.Interfaces;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.ViewModel.Objects
{
    public class InstanceViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// The tag key GetInstanceName looks up to produce Name.
        /// </summary>
        private const string NameTag = "Name";

        private IEC2Instance _instance;

        private bool _isSelected;
        private bool _isExpanded;

        /// <summary>
        /// Filled by the Get* methods on first access. Later PropertyChanged events from the
        /// instance do not recompute them.
        /// </summary>
        private Lazy<string[]> _securityGroups;
        private Lazy<string[]> _networkInterfaces;
        private Lazy<IEnumerable<Tuple<string, string>>> _tags;
        private Lazy<string> _name;

        public InstanceViewModel(IEC2Instance instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");
                              
            _instance = instance;
            _securityGroups = new Lazy<string[]>(GetSecurityGroupNames);
            _networkInterfaces = new Lazy<string[]>(GetNetworkInterfaceIds);
            _tags = new Lazy<IEnumerable<Tuple<string, string>>>(GetTags);
            _name = new Lazy<string>(GetInstanceName);

            // The subscription ties this view model to the instance until Dispose removes the
            // handler.
            _instance.PropertyChanged += OnInstancePropertyChange;
        }
        
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                Set(ref _isSelected, value, "IsSelected");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                // Expanding raises LaunchTime before IsExpanded, so bindings re-read that value
                // each time the item is expanded. Collapsing raises nothing extra.
                if (value)
                    RaisePropertyChanged("LaunchTime");

                Set(ref _isExpanded, value, "IsExpanded");
            }
        }
        
        #region Summary Panel Properties
        
        public string Name
        {
            get
            {
                // This is the cached Name tag value, or string.Empty when the instance has no tags
                // or no Name tag.
                return _name.Value;
            }
        }

        public string InstanceId
        {
            get
            {
                return _instance.InstanceId;
            }
        }

        public string State
        {
            get
            {
                // Returns string.Empty when either State or its Name is null. Otherwise it returns
                // the underlying value text.
                return _instance.State != null && _instance.State.Name != null ? 
                    _instance.State.Name.Value : string.Empty;
            }
        }

        public string InstanceType
        {
            get
            {
                return _instance.InstanceType.Value;
            }
        }

        #endregion Summary Panel Properties

        #region Basic Details Panel Properties

        public bool EbsOptimized
        {
            get
            {
                return _instance.EbsOptimized;
            }
        }

        public string RamDiskId
        {
            get
            {
                return _instance.RamDiskId;
            }
        }

        public string RootDeviceName
        {
            get
            {
                return _instance.RootDeviceName;
            }
        }

        public string RootDeviceType
        {
            get
            {
                return _instance.RootDeviceType != null ?
                    _instance.RootDeviceType.Value : string.Empty;
            }
        }

        public int AmiLaunchIndex
        {
            get
            {
                return _instance.AmiLaunchIndex;
            }
        }

        public string ClientToken
        {
            get
            {
                return _instance.ClientToken;
            }
        }

        public DateTimeOffset LaunchTime
        {
            get
            {
                return _instance.LaunchTime;
            }
        }

        public string AvailabilityZone
        {
            get
            {
                return _instance.Placement != null ?
                    _instance.Placement.AvailabilityZone : string.Empty;
            }
        }

        public string GroupName
        {
            get
            {
                return _instance.Placement != null ?
                    _instance.Placement.GroupName : string.Empty;
            }
        }

        public string Tenancy
        {
            get
            {
                return _instance.Placement != null && _instance.Placement.Tenancy != null
                    ? _instance.Placement.Tenancy.Value
                    : string.Empty;
            }
        }

        public string HypervisorType
        {
            get
            {
                return _instance.HypervisorType != null ?
                    _instance.HypervisorType.Value : string.Empty;
            }
        }

        public string VirtualizationType
        {
            get
            {
                return _instance.VirtualizationType != null ?
                    _instance.VirtualizationType.Value : string.Empty;
            }
        }

        public string Architecture
        {
            get
            {
                // Turns both null and an empty architecture into string.Empty.
                return (!string.IsNullOrEmpty(_instance.Architecture)) ?
                    _instance.Architecture : string.Empty;
            }
        }

        public string IamProfileName
        {
            get
            {
                // With no IAM instance profile, this returns the localized "none" text instead of
                // an empty string.
                return _instance.IamInstanceProfile != null ?
                    _instance.IamInstanceProfile.InstanceProfileName : Properties.Resources.InstanceViewModel_IamProfileName_None;
            }
        }

        public string ImageId
        {
            get
            {
                return _instance.ImageId;
            }
        }

        public string KeyName
        {
            get
            {
                return _instance.KeyName;
            }
        }

        public string Monitoring
        {
            get
            {
                return _instance.Monitoring != null ?
                    _instance.Monitoring.Value : string.Empty;
            }
        }

        public string InstanceLifecycle
        {
            get
            {
                return _instance.InstanceLifecycle != null ?
                    _instance.InstanceLifecycle.Value : string.Empty;
            }
        }

        public string SpotInstanceRequestId
        {
            get
            {
                return _instance.SpotInstanceRequestId;
            }
        }
        
        #endregion Basic Details Panel Properties

        #region Addresses Panel Properties

        public string PrivateDnsName
        {
            get
            {
                return _instance.PrivateDnsName;
            }
        }

        public string PrivateIpAddress
        {
            get
            {
                return _instance.PrivateIpAddress;
            }
        }

        public string PublicDnsName
        {
            get
            {
                return _instance.PublicDnsName;
            }
        }

        public string PublicIpAddress
        {
            get
            {
                return _instance.PublicIpAddress;
            }
        }

        #endregion Addresses Panel Properties

        #region Security Panel Properties

        public IEnumerable<string> SecurityGroups
        {
            get
            {
                return _securityGroups.Value;
            }
        }

        #endregion Security Panel Properties

        #region Network Panel Properties

        public IEnumerable<string> NetworkInterfaces
        {
            get
            {
                return _networkInterfaces.Value;
            }
        }

        public IEnumerable<Tuple<string, string>> Tags
        {
            get
            {
                return _tags.Value;
            }
        }
        
        #endregion Network Panel Properties

        #region Adanced Details Panel Properties

        public bool SourceDestinationCheck
        {
            get
            {
                return _instance.SourceDestinationCheck;
            }
        }

        public string SubnetId
        {
            get
            {
                // A null Subnet, and likewise a null Vpc below, gives string.Empty.
                if (_instance.Subnet == null)
                    return string.Empty;

                return _instance.Subnet.SubnetId;
            }
        }

        public string VpcId
        {
            get
            {
                if (_instance.Vpc == null)
                    return string.Empty;

                return _instance.Vpc.VpcId;
            }
        }

        public bool EnhancedNetworkingEnabled
        {
            get
            {
                return _instance.EnhancedNetworkingEnabled;
            }
        }

        public bool CanStart
        {
            get
            {
                return _instance.CanStart;
            }
        }

        public bool CanStop
        {
            get
            {
                return _instance.CanStop;
            }
        }

        public bool CanTerminate
        {
            get
            {
                return _instance.CanTerminate;
            }
        }

        public bool CanReboot
        {
            get
            {
                return _instance.CanReboot;
            }
        }

        #endregion Advanced Details Panel Properties

        #region Status Checks Panel Properties

        public string Platform
        {
            get
            {
                return _instance.Platform;
            }
        }

        public string Status
        {
            get
            {
                // Returns the status text from ToString, or string.Empty when no status is set.
                // SystemStatus follows the same rule.
                return _instance.Status != null ?
                    _instance.Status.ToString() : string.Empty;
            }
        }

        public string SystemStatus
        {
            get
            {
                return _instance.SystemStatus != null ?
                    _instance.SystemStatus.ToString() : string.Empty;
            }
        }

        /// <summary>
        /// Counts how many of the two status checks are Ok. The total is always 2. For example,
        /// Status Ok with SystemStatus Impaired gives (1, 2), and a null status counts as not
        /// passed.
        /// </summary>
        public Tuple<int, int> ChecksPassed
        {
            get
            {
                var passed = 0;

                if (_instance.Status == SummaryStatus.Ok)
                    passed++;
                if (_instance.SystemStatus == SummaryStatus.Ok)
                    passed++;

                return new Tuple<int, int>(passed, 2);
            }
        }

        #endregion Status Checks Panel Properties

        /// <summary>
        /// Passes the key text and token straight to the wrapped instance.
        /// InstancePasswordViewModel uses this to decrypt the password.
        /// </summary>
        public Task<string> GetPasswordAsync(string rsaKey, CancellationToken cancellationToken)
        {
            return _instance.GetPasswordAsync(rsaKey, cancellationToken);
        }

        /// <summary>
        /// Events whose sender is not an IEC2Instance are ignored. For a status change,
        /// ChecksPassed is raised before the original name so the derived count refreshes too.
        /// </summary>
        private void OnInstancePropertyChange(object sender, PropertyChangedEventArgs eventArgs)
        {
            var updatedInstance = sender as IEC2Instance;
            if (updatedInstance != null)
            {
                if (eventArgs.PropertyName == "Status" || eventArgs.PropertyName == "SystemStatus")
                {
                    RaisePropertyChanged(() => this.ChecksPassed);
                }

                RaisePropertyChanged(eventArgs.PropertyName);
            }
        }

        /// <summary>
        /// Returns an empty array when there are no security groups. Otherwise the names are sorted
        /// case-insensitively in the current culture, so "web", "Admin", "db" becomes "Admin",
        /// "db", "web".
        /// </summary>
        private string[] GetSecurityGroupNames()
        {
            if(_instance.SecurityGroups == null || _instance.SecurityGroups.Count() == 0)
                return new string[0];

                return _instance.SecurityGroups.Select(sg => sg.GroupName).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToArray();
            }

        private string[] GetNetworkInterfaceIds()
        {
            // Same pattern as the security groups: an empty array for null or none, otherwise the
            // ids sorted case-insensitively.
            if (_instance.NetworkInterfaces == null || _instance.NetworkInterfaces.Count() == 0)
                return new string[0];

            return _instance.NetworkInterfaces.Select(ni => ni.NetworkInterfaceId).OrderBy(id => id, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// Copies tags into an array of (key, value) tuples ordered by key, ignoring case. Null
        /// tags give an empty array.
        /// </summary>
        private IEnumerable<Tuple<string, string>> GetTags()
        {
            if (_instance.Tags == null)
                return new Tuple<string, string>[0];

            return _instance.Tags.OrderBy(t => t.Key, StringComparer.CurrentCultureIgnoreCase).Select(t => new Tuple<string, string>(t.Key, t.Value)).ToArray();
        }

        private string GetInstanceName()
        {
            var name = string.Empty;
            // ContainsKey is checked before indexing, so a missing Name tag leaves the empty
            // default instead of throwing.
            if (_instance.Tags != null && _instance.Tags.ContainsKey(InstanceViewModel.NameTag))
            {
                name = _instance.Tags[InstanceViewModel.NameTag];
            }

            return name;
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches from the instance's PropertyChanged and calls the base Cleanup, but only when
        /// called through Dispose with disposing true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _instance.PropertyChanged -= OnInstancePropertyChange;
                Cleanup();
            }
        }

        #endregion
    }
}
