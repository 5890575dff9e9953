/*
 * Describes a network interface. Its attachment, description, MAC address, DNS name, private IP,
 * source/destination check, subnet and status are settable, while its ID, zone, owner and security
 * groups are read-only.
 */
using System.Collections.Generic;
using Amazon.EC2;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface INetworkInterface
    {
        INetworkAttachment Attachment { get; set; }
        string AvailabilityZone { get; }
        string Description { get; set; }
        IEnumerable<ISecurityGroup> SecurityGroups { get; }
        string MacAddress { get; set; }
        string NetworkInterfaceId { get; }
        string OwnerId { get; }
        string PrivateDnsName { get; set; }
        string PrivateIpAddress { get; set; }
        bool SourceDestinationCheck { get; set; }
        ISubnet Subnet { get; set; }
        NetworkInterfaceStatus Status { get; set; }
    }
}
