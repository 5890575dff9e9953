/*
 * Describes an EBS volume as a bindable model: read-only size, IOPS, zone, snapshot, type and
 * attachments, settable state and encryption flag, and a mutable tag dictionary, unlike the
 * instance's read-only tags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Amazon.EC2;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IEbsVolume : INotifyPropertyChanged
    {
        IEnumerable<IVolumeAttachment> Attachments { get; }
        string AvailabilityZone { get; }
        DateTimeOffset CreateTime { get; }
        bool Encrypted { get; set; }
        int Iops { get; }
        int Size { get; }
        string SnapshotId { get; }
        VolumeState State { get; set; }
        IDictionary<string, string> Tags { get; }
        string VolumeId { get; }
        VolumeType VolumeType { get; }
    }
}
