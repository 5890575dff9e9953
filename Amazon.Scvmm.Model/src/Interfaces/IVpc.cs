/*
 * Describes a VPC with its CIDR block, DHCP options id, tenancy, default flag, state and tags,
 * plus settable sequences of its subnets and security groups.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System.Collections.Generic;

    using Amazon.EC2;
    
    public interface IVpc
    {
        string VpcId { get; }
        string CidrBlock { get; set; }
        string DhcpOptionsId { get; }
        Tenancy InstanceTenancy { get; set; }
        bool IsDefault { get; }
        VpcState State { get; set; }
        IDictionary<string, string> Tags { get; }
        /// <summary>
        /// ISubnet and ISecurityGroup each expose a Vpc property, so these sequences and those
        /// back-references link both ways.
        /// </summary>
        IEnumerable<ISubnet> Subnets { get; set; }
        IEnumerable<ISecurityGroup> SecurityGroups { get; set; }
    }
}
