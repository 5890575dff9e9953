/*
 * Links an EC2 instance to an EBS volume, recording the device name, attach time, EC2 attachment
 * state and a delete-on-termination flag.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System;

    using Amazon.EC2;

    public interface IVolumeAttachment
    {
        DateTimeOffset AttachTime { get; }
        bool DeleteOnTermination { get; set; }
        string Device { get; }
        VolumeAttachmentState State { get; set; }
        IEC2Instance Instance { get; }
        IEbsVolume Volume { get; }
    }
}
