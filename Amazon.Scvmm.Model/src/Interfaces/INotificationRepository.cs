/*
 * Holds a collection of notifications. It has methods to add or dismiss one notification or many,
 * and to clear them all, plus events that report added, removed or cleared notifications.
 */
namespace Amazon.Scvmm.Model.Interfaces
{
    using System;
    using System.Collections.Generic;

    public interface INotificationRepository
    {
        /// <summary>
        /// The added and removed events pass the affected notifications as the event argument.
        /// </summary>
        event EventHandler<IEnumerable<INotification>> NotificationsAdded;
        event EventHandler<IEnumerable<INotification>> NotificationsRemoved;
        /// <summary>
        /// The cleared event carries no notification list.
        /// </summary>
        event EventHandler NotificationsCleared;
        
        IEnumerable<INotification> Notifications { get; }

        void AddNotification(INotification notification);
        void AddNotifications(IEnumerable<INotification> notifications);
        void DismissNotification(INotification notification);
        void DismissNotifications(IEnumerable<INotification> notifications);
        void ClearNotifications();
    }
}
