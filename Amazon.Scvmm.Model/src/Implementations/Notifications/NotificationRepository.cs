namespace Amazon.Scvmm.Model.Implementations.Notifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Model.Interfaces;
    using Tools.Utilities.Logging;

    /// <summary>
    ///     Used to manage the current set of notifications and notifies the UI when they change
    /// </summary>
    public class NotificationRepository: INotificationRepository
    {
        private ILogger _logger;

        /// <summary>
        /// Single lock object for the list, the cached snapshot and ClearNotifications, so readers
        /// never see a half-applied change.
        /// </summary>
        private object _lock;

        private List<INotification> _notificationRepository;

        /// <summary>
        /// Cached read-only copy handed out by Notifications; set to null whenever the list changes
        /// so the next read rebuilds it.
        /// </summary>
        private IEnumerable<INotification> _externalNotificationRepository;

        /// <summary>Raised when new notifications are added</summary>
        public event EventHandler<IEnumerable<INotification>> NotificationsAdded;

        /// <summary>Raised when notifications are dismissed</summary>
        public event EventHandler<IEnumerable<INotification>> NotificationsRemoved;

        /// <summary>Raised when all notifications are cleared</summary>
        public event EventHandler NotificationsCleared;

        /// <summary>
        ///     Initializes a new instance of the NotificationRepository class
        /// </summary>
        /// <param name="logger">The logger to write messages to</param>
        public NotificationRepository(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            this._logger = logger;
            this._lock = new object();

            this._notificationRepository = new List<INotification>();
        }

        /// <summary>
        ///     Gets the current service notifications
        /// </summary>
        public IEnumerable<INotification> Notifications
        {
            get
            {
                lock (this._lock)
                {
                    // The snapshot is rebuilt lazily on the first read after a change, so callers
                    // can enumerate it without holding the lock while writers keep mutating the
                    // live list.
                    if (this._externalNotificationRepository == null)
                    {
                        this._externalNotificationRepository = this._notificationRepository.ToList();
                    }

                    return this._externalNotificationRepository;
                }
            }
        }

        /// <summary>
        ///     Adds notification to the repository
        /// </summary>
        /// <param name="notification">The notification to add</param>
        public void AddNotification(INotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException("notification");
            }

            // Events are raised outside the lock and only with the items that actually changed; a
            // duplicate add yields an empty list and no event.
            var notificationsAdded = this.AddNotificationsToRepository(new List<INotification> { notification });
            this.RaiseNotificationEvent(notificationsAdded, this.NotificationsAdded);
        }

        /// <summary>
        ///     Adds notifications to the repository
        /// </summary>
        /// <param name="notifications">The notifications to add</param>
        public void AddNotifications(IEnumerable<INotification> notifications)
        {
            if (notifications == null)
            {
                throw new ArgumentNullException("notifications");
            }

            var notificationsAdded = this.AddNotificationsToRepository(notifications);
            this.RaiseNotificationEvent(notificationsAdded, this.NotificationsAdded);
        }

        /// <summary>
        ///     Clears a notification from the repository
        /// </summary>
        /// <param name="notification">The notification to dismiss</param>
        public void DismissNotification(INotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException("notification");
            }

            // Dismissing a notification that is not present is logged and raises no event.
            var notificationsRemoved = this.RemoveNotificationsFromRepository(new List<INotification> { notification });
            this.RaiseNotificationEvent(notificationsRemoved, this.NotificationsRemoved);
        }

        /// <summary>
        ///     Clears all of a certain type of notification from the repository
        /// </summary>
        /// <param name="notifications">The notifications to dismiss</param>
        public void DismissNotifications(IEnumerable<INotification> notifications)
        {
            if (notifications == null)
            {
                throw new ArgumentNullException("notifications");
            }

            var notificationsRemoved = this.RemoveNotificationsFromRepository(notifications);
            this.RaiseNotificationEvent(notificationsRemoved, this.NotificationsRemoved);
        }

        /// <summary>Clears all notifications in the repository</summary>
        public void ClearNotifications()
        {
            lock (this._lock)
            {
                // Clearing an empty repository raises nothing, so listeners only hear about real
                // changes.
                if (this._notificationRepository.Any())
                {
                    this._notificationRepository.Clear();
                    // Invalidates the snapshot so the next read returns an empty copy instead of
                    // the stale list.
                    this._externalNotificationRepository = null;

                    var notificationsCleared = this.NotificationsCleared;
                    if (notificationsCleared != null)
                    {
                        // This handler runs while the lock is held, unlike the add and remove
                        // events; a handler that blocks on another thread touching this repository
                        // can deadlock.
                        notificationsCleared(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        ///     Adds notifications to the repository
        /// </summary>
        /// <param name="notifications">The notifications to add</param>
        /// <returns>The notifications that were actually added to the repository</returns>
        private IEnumerable<INotification> AddNotificationsToRepository(IEnumerable<INotification> notifications)
        {
            var notificationsAdded = new List<INotification>();

            lock (this._lock)
            {
                foreach (var notification in notifications)
                {
                    // Duplicates are detected with Contains, so the notification type's equality
                    // decides what counts as the same item.
                    if (!this._notificationRepository.Contains(notification))
                    {
                        this._notificationRepository.Add(notification);
                        notificationsAdded.Add(notification);
                    }
                    else
                    {
                        this._logger.Error(string.Format(
                            "Notification already exsists in repository. Title={0}, Description={1}, StartTime={2}",
                            notification.Title,
                            notification.Description,
                            notification.StartTime));
                    }
                }

                // The snapshot is only invalidated when something changed, so a batch of pure
                // duplicates keeps the existing copy.
                if (notificationsAdded.Any())
                {
                    this._externalNotificationRepository = null;
                }
            }

            return notificationsAdded;
        }

        /// <summary>
        ///     Removes notifications from the repository
        /// </summary>
        /// <param name="notifications">The notifications to remove</param>
        /// <returns>The notifications that were actually removed from the repository</returns>
        private IEnumerable<INotification> RemoveNotificationsFromRepository(IEnumerable<INotification> notifications)
        {
            var notificationsRemoved = new List<INotification>();

            lock (this._lock)
            {
                foreach (var notification in notifications)
                {
                    // List.Remove drops only the first equal item and returns false when none
                    // matches.
                    if (this._notificationRepository.Remove(notification))
                    {
                        notificationsRemoved.Add(notification);
                    }
                    else
                    {
                        this._logger.Error(string.Format(
                            "Notification was not in repository. Title={0}, Description={1}, StartTime={2}",
                            notification.Title,
                            notification.Description,
                            notification.StartTime));
                    }
                }

                if (notificationsRemoved.Any())
                {
                    this._externalNotificationRepository = null;
                }
            }

            return notificationsRemoved;
        }

        /// <summary>
        /// Shared by add and dismiss; an empty change set is swallowed so subscribers never get an
        /// empty list.
        /// </summary>
        private void RaiseNotificationEvent(
            IEnumerable<INotification> notificationChanges,
            EventHandler<IEnumerable<INotification>> notificationChangedEvent)
        {
            if (notificationChanges.Any())
            {
                // Copying the delegate to a local keeps a subscriber that unsubscribes meanwhile
                // from causing a null call.
                var addedHandler = notificationChangedEvent;
                if (addedHandler != null)
                {
                    addedHandler(this, notificationChanges);
                }
            }
        }
    }
}
