/*
 * One security rule: a protocol, a port range from FromPort to ToPort, and IP ranges.
 */
using System.Collections.Generic;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IIpPermission
    {
        int FromPort { get; }
        int ToPort { get; }
        IEnumerable<string> IpRanges { get; }
        string IpProtocol { get; }
    }
}
