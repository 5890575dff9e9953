/*
 * Links a network interface to an instance at a device index, with attachment ID, attach time,
 * settable status and a settable delete-on-termination flag.
 */
using System;
using Amazon.EC2;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface INetworkAttachment
    {
        string AttachmentId { get; }
        DateTimeOffset AttachTime { get; }
        bool DeleteOnTermination { get; set; }
        int DeviceIndex { get; }
        IEC2Instance Instance { get; }
        INetworkInterface NetworkInterface { get; }
        AttachmentStatus Status { get; set; }
    }
}
