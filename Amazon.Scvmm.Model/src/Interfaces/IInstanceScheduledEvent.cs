/*
 * A scheduled EC2 event for an instance: its code, description, and the window from NotBefore to
 * NotAfter.
 */
using System;
using Amazon.EC2;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface IInstanceScheduledEvent
    {
        EventCode EventCode { get; }
        string Description { get; }
        DateTimeOffset NotBefore { get; }
        DateTimeOffset NotAfter { get; }
    }
}
