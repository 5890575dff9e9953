/*
 * Builds an INetworkInterface from an EC2 SDK InstanceNetworkInterface. The constructor copies the
 * identifying, address, check-flag and status values and wraps the SDK attachment in a
 * NetworkAttachment. Nothing reads from the SDK object after construction, so later changes to its
 * properties are not seen here.
 */
using System.Collections.Generic;
using Amazon.Scvmm.Model.Interfaces;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// See <see cref="Amazon.Scvmm.Model.Interfaces.INetworkInterface"/> for more information
    /// </summary>
    public class NetworkInterface : INetworkInterface
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkInterface" /> class.
        /// </summary>
        /// <param name="nic">The configuration to populate this instance with.</param>
        /// <exception cref="System.ArgumentNullException">nic</exception>
        public NetworkInterface(EC2.Model.InstanceNetworkInterface nic)
        {
            // A null nic is rejected before any of its values are read.
            if (nic == null)
            {
                throw new System.ArgumentNullException("nic");
            }
            // NetworkInterfaceId and OwnerId have private setters and are only ever set here.
            // Description, the private addresses, the check flag, Status and Attachment have
            // public setters and can change later.
            NetworkInterfaceId = nic.NetworkInterfaceId;
            Description = nic.Description;
            OwnerId = nic.OwnerId;
            PrivateDnsName = nic.PrivateDnsName;
            PrivateIpAddress = nic.PrivateIpAddress;
            // The SDK's SourceDestCheck value is exposed under the name SourceDestinationCheck.
            SourceDestinationCheck = nic.SourceDestCheck;
            Status = nic.Status;
            // nic.Attachment must be present: NetworkAttachment's constructor throws
            // ArgumentNullException for a null attachment, so building an interface that has no
            // attachment fails here.
            Attachment = new NetworkAttachment(nic.Attachment);
        }
        #endregion

        #region INetworkInterface Members

        /// <inheritdoc />
        public INetworkAttachment Attachment { get; set; }

        /// <inheritdoc />
        public string AvailabilityZone
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <inheritdoc />
        public string Description { get; set; }

        /// <inheritdoc />
        public IEnumerable<ISecurityGroup> SecurityGroups
        {
            get { throw new System.NotImplementedException(); }
        }

        /// <inheritdoc />
        public string MacAddress
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        /// <inheritdoc />
        public string NetworkInterfaceId { get; private set; }

        /// <inheritdoc />
        public string OwnerId { get; private set; }

        /// <inheritdoc />
        public string PrivateDnsName { get; set; }

        /// <inheritdoc />
        public string PrivateIpAddress { get; set; }

        /// <inheritdoc />
        public bool SourceDestinationCheck { get; set; }

        /// <inheritdoc />
        public ISubnet Subnet
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        /// <inheritdoc />
        public EC2.NetworkInterfaceStatus Status { get; set; }

        #endregion
    }
}
