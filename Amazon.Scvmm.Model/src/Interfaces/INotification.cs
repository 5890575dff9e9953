/*
 * Describes a notification whose title, description and start time are read-only, while progress,
 * status, message, error and last-update time can be set later; it inherits
 * INotifyPropertyChanged, so observers can subscribe to its changes.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System;
    using System.ComponentModel;

    using Amazon.Scvmm.Model.Implementations;

    public interface INotification : INotifyPropertyChanged
    {
        string Title { get; }
        string Description { get; }
        DateTimeOffset StartTime { get; }
        DateTimeOffset LastUpdate { get; set; }
        int Progress { get; set; }
        bool HasProgress { get; }
        NotificationStatus Status { get; set; }
        string Message { get; set; }
        Exception ErrorException { get; set; }
    }
}
