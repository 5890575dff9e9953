using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// See <see cref="Amazon.Scvmm.Model.Interfaces.INetworkAttachment"/> for more information
    /// </summary>
    public class NetworkAttachment  : INetworkAttachment
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkAttachment" /> class.
        /// </summary>
        /// <param name="attachment">The configuration to populate this object with.</param>
        /// <exception cref="System.ArgumentNullException">attachment</exception>
        public NetworkAttachment(EC2.Model.InstanceNetworkInterfaceAttachment attachment)
        {
            // The attachment is required, so a NetworkInterface cannot be built from an SDK
            // interface whose Attachment is null.
            if (attachment == null)
            {
                throw new System.ArgumentNullException("attachment");
            }
            AttachmentId = attachment.AttachmentId;
            // The SDK time is converted through the same helper used by profiles and events, so
            // all times in the model are DateTimeOffset.
            AttachTime = CallHelper.SDKDateTimeToOffset(attachment.AttachTime);
            DeleteOnTermination = attachment.DeleteOnTermination;
            DeviceIndex = attachment.DeviceIndex;
            Status = attachment.Status;
        }
        #endregion

        #region INetworkAttachment Members

        /// <inheritdoc />
        public string AttachmentId { get; private set; }

        /// <inheritdoc />
        public System.DateTimeOffset AttachTime { get; private set; }

        /// <inheritdoc />
        public bool DeleteOnTermination { get; set; }

        /// <inheritdoc />
        public int DeviceIndex { get; private set; }

        /// <inheritdoc />
        public IEC2Instance Instance
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <inheritdoc />
        public INetworkInterface NetworkInterface
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <inheritdoc />
        public EC2.AttachmentStatus Status { get; set; }

        #endregion
    }
}
