/*
 * Wraps one EC2 volume description as an observable model object. The constructor copies the
 * fields it treats as fixed (zone, creation time, IOPS, size, snapshot, id, type) once, then hands
 * the rest to UpdateWith. The cache calls UpdateWith again whenever a fresh description of the
 * same volume arrives, so one EbsVolume instance stays in use across refreshes and only its
 * attachments, encryption flag, state and tags change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;

using GalaSoft.MvvmLight;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

using EBSVolume = Amazon.EC2.Model.Volume;

namespace Amazon.Scvmm.Model.Implementations
{
    public class EbsVolume : ObservableObject, IEbsVolume
    {
        private ILogger _log;
        private IEC2Region _region;
        private List<IVolumeAttachment> _attachments;
        private bool _encrypted;
        private VolumeState _state;
        private Dictionary<string, string> _tags;
        
        private ReadOnlyDictionary<string, string> _readOnlytags;

        public EbsVolume(ILogger log,
            IEC2Region region,
            EBSVolume volume)
        {
            if (log == null) { throw new ArgumentNullException("log"); }
            if (region == null) { throw new ArgumentNullException("region"); }
            if (volume == null) { throw new ArgumentNullException("volume"); }

            _log = log;
            _region = region;

            this.AvailabilityZone = volume.AvailabilityZone;
            this.CreateTime = CallHelper.SDKDateTimeToOffset(volume.CreateTime);
            this.Iops = volume.Iops;
            this.Size = volume.Size;
            this.SnapshotId = volume.SnapshotId;
            this.VolumeId = volume.VolumeId;
            this.VolumeType = volume.VolumeType;

            // Called last so that wrapping attachments in UpdateWith can use the _log and _region
            // fields already set above.
            UpdateWith(volume);
        }

        public void UpdateWith(EBSVolume volume)
        {
            if (volume == null) { throw new ArgumentNullException("volume"); }

            // Attachments
            _attachments = new List<IVolumeAttachment>();
            // A new list is built on each update rather than merged, so attachments missing from
            // the newer description disappear, and a null Attachments gives an empty list.
            if (volume.Attachments != null)
            {
                foreach (var attachment in volume.Attachments)
                {
                    _attachments.Add(new VolumeAttachment(_log, _region, attachment));
                }
            }

            // Encrypted and State go through MvvmLight's Set, which raises PropertyChanged only
            // when the value differs, so bindings hear about a real change but not about a refresh
            // that leaves the value the same.
            this.Encrypted = volume.Encrypted;
            this.State = volume.State;

            _tags = new Dictionary<string, string>();
            if (volume.Tags != null)
            {
                foreach (Tag t in volume.Tags)
                {
                    // Assigning through the indexer means a repeated tag key keeps the last value
                    // instead of throwing as Add would.
                    _tags[t.Key] = t.Value;
                }
            }

            // Tags is swapped for a new read-only wrapper on each update; its private setter
            // raises no change notification, and callers holding the old wrapper keep seeing the
            // old tags.
            _readOnlytags = new ReadOnlyDictionary<string, string>(_tags);
            this.Tags = _readOnlytags;

        }

        public IEnumerable<IVolumeAttachment> Attachments { get { return _attachments; } }

        public string AvailabilityZone { get; private set; }

        public DateTimeOffset CreateTime { get; private set; }

        public bool Encrypted {
            get 
            { 
                return _encrypted;
            }
            set
            {
                Set(() => this.Encrypted, ref _encrypted, value);
            }
        }

        public int Iops { get; private set; }

        public int Size { get; private set; }

        public string SnapshotId { get; private set; }

        public VolumeState State {
            get 
            {
                return _state;
            }
            set
            {
                Set(() => this.State, ref _state, value);
            }
        }

        public IDictionary<string, string> Tags { get; private set; }

        public string VolumeId { get; private set; }

        public VolumeType VolumeType { get; private set; }
    }
}
