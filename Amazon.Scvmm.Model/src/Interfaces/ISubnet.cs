/*
 * Describes a subnet tied to one availability zone and one VPC. It exposes its CIDR block,
 * available address count, default and public-IP flags, EC2 SubnetState and tags.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System.Collections.Generic;

    using Amazon.EC2;

    public interface ISubnet
    {
        string AvailabilityZone { get; }
        int AvailableIpAddressCount { get; set; }
        string CidrBlock { get; set; }
        bool DefaultForAvailabilityZone { get; set; }
        bool MapPublicIpOnLaunch { get; set; }
        SubnetState State { get; set; }
        string SubnetId { get; }
        IVpc Vpc { get; }
        IDictionary<string, string> Tags { get; }
    }
}
