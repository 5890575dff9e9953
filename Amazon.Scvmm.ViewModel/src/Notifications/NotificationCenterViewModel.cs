using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Commands;
using Amazon.Scvmm.ViewModel.Interfaces;
using Amazon.Scvmm.ViewModel.Properties;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.ViewModel.Notifications
{
    /// <summary>
    /// Mirrors the notification repository into an observable list for the UI and keeps the
    /// new-notification flag; dispose it to detach from the repository events.
    /// </summary>
    public class NotificationCenterViewModel : ViewModelBase, IDisposable
    {
        #region Members

        private readonly ILogger _logger;

        private readonly INotificationRepository _notificationRepository;

        private readonly INotificationViewModelFactory _notificationViewModelFactory;

        private readonly IDispatcher _dispatcher;

        /// <summary>
        /// Lazy so the command object is only built the first time the view binds to it.
        /// </summary>
        private Lazy<NamedRelayCommand> _dismissAllNotifications;
        
        private bool _hasNewNotifications;

        private bool _notificationsOpened;
        
        #endregion

        public NotificationCenterViewModel(ILogger logger,
            INotificationViewModelFactory notificationViewModelFactory,
            INotificationRepository notificationRepository,
            IDispatcher dispatcher)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (notificationViewModelFactory == null)
            {
                throw new ArgumentNullException("notificationViewModelFactory");
            }

            if (notificationRepository == null)
            {
                throw new ArgumentNullException("notificationRepository");
            }

            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _logger = logger;

            _notificationViewModelFactory = notificationViewModelFactory;

            _notificationRepository = notificationRepository;

            _dispatcher = dispatcher;
            _dismissAllNotifications = new Lazy<NamedRelayCommand>(() => new NamedRelayCommand(Resources.NotificationCenterViewModel_DismissAllNotificationsCommand,
                OnExecuteDismissAllNotifications, CanExecuteDismissAllNotifications));

            //Instantiate ViewModels Notification whose models are in the repository 
            IEnumerable<NotificationBaseViewModel> notificationViewModels = _notificationRepository.Notifications.Select(n => _notificationViewModelFactory.CreateNotificationViewModel(n)).Where(vm => vm != null);
            
            // The list is seeded from the repository before the event handlers are attached, so a
            // change raised between the two steps is not applied to this list.
            Notifications = new ObservableCollection<NotificationBaseViewModel>(notificationViewModels);
            
            //If we have any notifications at startup, lets display the little red dot on the icon to show we have notifications. 
            if (Notifications.Any())
            {
                // Notifications that already exist at startup count as new until the center is
                // first opened.
                HasNewNotifications = true;
            }

            //attach to events published by the repository.  
            _notificationRepository.NotificationsAdded += OnNotificationsAdded;

            // The repository holds these handlers, so it keeps this view model alive until Dispose
            // unsubscribes them.
            _notificationRepository.NotificationsRemoved += OnNotificationsRemoved;

            _notificationRepository.NotificationsCleared += OnNotificationsCleared;

        }

        #region Notifications Collection

        public ObservableCollection<NotificationBaseViewModel> Notifications { get; private set; }
        
        #endregion

        #region Commands
        public NamedRelayCommand DismissAllNotifications
        {
            get { return _dismissAllNotifications.Value; }
        }

        #endregion

        #region Properties

        public bool HasNewNotifications
        {
            get { return _hasNewNotifications; }
            private set
            {
                // Set raises PropertyChanged only when the value actually changes.
                Set(ref _hasNewNotifications, value);            
            }
        }

        public bool NotificationsOpened
        {
            get { return _notificationsOpened; }
            set
            {
                if (value)
                {
                    // Opening clears the new flag before the flag's own value is stored; closing
                    // leaves the new flag untouched.
                    HasNewNotifications = false;  
    
                    foreach (NotificationBaseViewModel notification in Notifications)
                    {
                        // Elapsed times refresh only when the center is opened, not continuously.
                        notification.UpdateElaspedTimeOnNotification();
                    }
                }

                // Stored last, so the UI sees the new-notification flag and the elapsed times
                // updated before the open state changes.
                Set(ref _notificationsOpened, value);
            }
        }

        #endregion
       
        #region Command Implementation
        /// <summary>
        /// Does not touch the local list; it empties only when the repository raises
        /// NotificationsCleared and the handler runs on the UI thread.
        /// </summary>
        private void OnExecuteDismissAllNotifications()
        {
            //tell the notification service to clear any notification it was managing. With the clear all action, each removed notification is sent through the back end that the client
            //can remove it as well.
            _notificationRepository.ClearNotifications();
        }

        /// <summary>
        /// Evaluated against the UI-side list, so it can lag behind the repository until the queued
        /// update has run.
        /// </summary>
        private bool CanExecuteDismissAllNotifications()
        {
            //If we have any notifications, it's an enabled command. 
            if (Notifications.Any())
            {
                return true;
            }

            return false;
        }

        #endregion    

        #region Repository Event Handlers

        private void OnNotificationsAdded(object sender, IEnumerable<INotification> addedNotifications)
        {
            // An empty batch queues no UI work and is only logged.
            if (addedNotifications.Any())
            {
                // Repository events may arrive off the UI thread, and the bound collection must
                // only be changed on the dispatcher thread.
                RunOperationOnUiThread(new NotificationsCollectionUpdate(UpdateNotificationsWithAddedNotifications), addedNotifications);
            }
            else
            {
                _logger.Warn("Notification Repository sent NotificationAdded event with no notifications.");
            }
        }

        private void OnNotificationsRemoved(object sender, IEnumerable<INotification> removedNotifications)
        {
            if (removedNotifications.Any())
            {
                RunOperationOnUiThread(new NotificationsCollectionUpdate(UpdateNotificationsWithRemovedNotifications), removedNotifications);
            }
            else
            {
                _logger.Warn("Notification Repository sent NotificationRemoved event with no notifications.");
            }

        }

        /// <summary>
        /// No guard here: a clear is always queued, even when the list is already empty.
        /// </summary>
        private void OnNotificationsCleared(object sender, EventArgs eventArgs)
        {
            RunOperationOnUiThread(new NotificationsCollectionCleared(ClearNotifications));
        }

        #endregion

        #region UI Thread Updates

        /// <summary>
        /// Most collection items are updated based upon the async events from the Notification Repository. We need to update the Collection, which is bound to the UI, on the Windows UI thread. 
        /// We use the dispatcher to run the operation on the UI thread for us. 
        /// </summary>
        private void RunOperationOnUiThread(Delegate uiOperation, params object[] args)
        {
            // Queued, not run inline, so the handler returns before the list changes and updates
            // run later in dispatcher order.
            _dispatcher.BeginInvokeAsync(uiOperation, args);
        }

        /// <summary>
        /// The delegate signatures must match the arguments passed to BeginInvokeAsync, or the
        /// dynamic invoke fails at run time.
        /// </summary>
        private delegate void NotificationsCollectionUpdate(IEnumerable<INotification> notifications);

        private delegate void NotificationsCollectionCleared();

        /// <summary>
        /// Each item goes in at index 0, so a batch ends up in reverse order with its last item on
        /// top.
        /// </summary>
        private void UpdateNotificationsWithAddedNotifications(IEnumerable<INotification> addedNotifications)
        {
            //synchronously update the Observable collection. 
            foreach (INotification notification in addedNotifications)
            {
                //Create the subclassed NotificationBaseViewModel from the Repository addition. 
                NotificationBaseViewModel notificationViewModel = _notificationViewModelFactory.CreateNotificationViewModel(notification);

                //protect against the factory returning null. 
                if (notificationViewModel != null)
                {
                    //We always add them at the top of the list. 
                    Notifications.Insert(0, notificationViewModel);
                }
            }

            //If we have added any notifications and the notifications are closed, turn on the little red dot indicating new notifications. 
            if (addedNotifications.Any() && !NotificationsOpened)
            {
                // The flag is set if the batch had any items, even when the factory returned null
                // for all of them.
                HasNewNotifications = true;
            }
        }

        /// <summary>
        /// Matching is by reference to the wrapped notification; SingleOrDefault throws if two view
        /// models wrap the same one.
        /// </summary>
        private void UpdateNotificationsWithRemovedNotifications(IEnumerable<INotification> removedNotifications)
        {
            foreach (INotification notification in removedNotifications)
            {
                //grab the viewmodel to remove based upon backend that it wraps:
                NotificationBaseViewModel notificationToRemove = Notifications.Where(n => n.Notification == notification).SingleOrDefault();

                if (notificationToRemove != null)
                {
                    //remove it from the ObservableCollection which will remove it from the UI
                    Notifications.Remove(notificationToRemove);

                    // Removed view models are disposed here, so nothing else may keep using them
                    // afterwards.
                    notificationToRemove.Dispose();
                }
            }

            //If after updating the collection, we are out of notifications, close the notification bar. 
            if (!Notifications.Any())
            {
                // An empty list closes the center; this does not change the new-notification flag.
                NotificationsOpened = false;
            }
        }

        /// <summary>
        /// We close the notification bar. 
        /// </summary>
        private void ClearNotifications()
        {
            // Dispose every item before clearing, because Clear drops the references without
            // disposing them.
            CleanUpNotificationBaseVieModel();

            Notifications.Clear();

            // Setting to false goes through the setter, which leaves the new-notification flag as
            // it was.
            NotificationsOpened = false;
        }

        #endregion

        #region Dispose Related Methods

        /// <summary>
        /// Disposes the items without removing them from the list.
        /// </summary>
        private void CleanUpNotificationBaseVieModel()
        {
            foreach (NotificationBaseViewModel viewModel in Notifications)
            {
                viewModel.Dispose();
            }
        }

        public void Dispose()
        {
            //virtual version of dispose with boolean
            //GC.SuppressFinalize(this) removes it from Finalizer Queue
            //finalizers will be called once if GC ever figures it needs to collect object that was never disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Updates that were already queued on the dispatcher can still run after this
                // point.
                CleanUpNotificationBaseVieModel();

                _notificationRepository.NotificationsAdded -= OnNotificationsAdded;
                _notificationRepository.NotificationsRemoved -= OnNotificationsRemoved;
                _notificationRepository.NotificationsCleared -= OnNotificationsCleared;

                //MVVMLight Dispose method
                base.Cleanup();
            }
        }

        #endregion
    }

}
