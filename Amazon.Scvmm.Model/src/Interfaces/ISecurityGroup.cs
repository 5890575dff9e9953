/*
 * Describes a security group with an editable name and description, a read-only id and owner,
 * separate ingress and egress permission lists, its VPC and a tag dictionary.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System.Collections.Generic;

    public interface ISecurityGroup
    {
        string Description { get; set; }
        string GroupId { get; }
        string GroupName { get; set; }
        IEnumerable<IIpPermission> IpPermissionsIngress { get; }
        IEnumerable<IIpPermission> IpPermissionsEgress { get; }
        string OwnerId { get; }
        IVpc Vpc { get; }
        IDictionary<string, string> Tags { get; }
    }
}
