/*
 * Mirrors a model notification for binding: the read-only properties pass straight through to the
 * notification. Every PropertyChanged from the notification is re-raised under the same name so
 * bound views refresh. Subclasses hook in extra reactions through
 * ProcessNotificationPropertyChangedEvent. A lazily created dismiss command removes the
 * notification through the INotificationRepository from the service locator. Dispose unsubscribes
 * from the notification's event, whose handler otherwise keeps this view model referenced by the
 * notification.
 */
using Amazon.Scvmm.Model.Implementations;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Commands;
using Amazon.Scvmm.ViewModel.Properties;
using GalaSoft.MvvmLight;
using Microsoft.Practices.ServiceLocation;
using System;
using System.ComponentModel;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;

namespace Amazon.Scvmm.ViewModel.Notifications
{
   public abstract class NotificationBaseViewModel : ViewModelBase, IDisposable
   {
      /// <summary>
      /// Created on the first access to DismissNotification and then reused.
      /// </summary>
      private Lazy<NamedRelayCommand> _dismissNotification;

      protected NotificationBaseViewModel(ILogger logger, INotification notification) : this(logger, notification, false)
      {
      }

      protected NotificationBaseViewModel(ILogger logger, INotification notification, bool hasMoreDetails)
      {
         if (logger == null)
         {
            throw new ArgumentNullException("logger");
         }

         if (notification == null)
         {
            throw new ArgumentNullException("notification");
         }

         // The lambda defers building the command, including its resource lookup, until something
         // reads DismissNotification.
         _dismissNotification = new Lazy<NamedRelayCommand>(() =>
                                                            new NamedRelayCommand(Resources.NotificationCenterViewModel_DismissNotificationCommand,
                                                            OnExecuteDismissNotification));

         this.HasMoreDetails = hasMoreDetails;
         this.Logger = logger;
         this.Notification = notification;
         // This subscription must be undone in Dispose, or the notification keeps a reference to
         // this view model.
         this.Notification.PropertyChanged += OnNotificationPropertyChanged;
      }

      protected ILogger Logger { get; private set; }

      public INotification Notification { get; private set; }

      public string Title
      {
         get { return Notification.Title; }
      }

      public string Description
      {
         get { return Notification.Description; }
      }

      public DateTimeOffset StartTime
      {
         get { return Notification.StartTime; }
      }

      public DateTimeOffset LastUpdate
      {
         get { return Notification.LastUpdate; }
      }

      public int Progress
      {
         get { return Notification.Progress; }
      }

      public Boolean HasProgress
      {
         get { return Notification.HasProgress; }
      }

      public NotificationStatus Status
      {
         get { return Notification.Status; }
      }

      public string Message
      {
         get { return Notification.Message; }
      }

      public Exception ErrorException
      {
          get { return Notification.ErrorException; }
      }

      public NamedRelayCommand DismissNotification
      {
         get { return _dismissNotification.Value; }
      }

      public bool HasMoreDetails { get; private set; }

      private void OnExecuteDismissNotification()
      {
         var repo = ServiceLocator.Current.GetInstance<INotificationRepository>();
         repo.DismissNotification(Notification);
      }

      private void OnNotificationPropertyChanged(object sender, PropertyChangedEventArgs propertyChanged)
      {
          // Events from a sender that is not an INotification, or with null arguments, are
          // ignored. The name is re-raised unchanged because the pass-through properties here
          // share the notification's property names; for example, a Progress change refreshes
          // Progress.
          var notification = sender as INotification;

          if (notification != null && propertyChanged != null)
          {
              RaisePropertyChanged(propertyChanged.PropertyName);
              ProcessNotificationPropertyChangedEvent(propertyChanged);
          }
      }

      /// <summary>
      /// Raises a StartTime change without changing any value, so bindings re-read StartTime and
      /// anything computed from it.
      /// </summary>
      public void UpdateElaspedTimeOnNotification()
      {
         RaisePropertyChanged("StartTime");
      }

      /// <summary>
      /// Called after the re-raise; it is empty here, and subclasses override it to react to
      /// specific notification properties.
      /// </summary>
      protected virtual void ProcessNotificationPropertyChangedEvent(PropertyChangedEventArgs propertyChanged)
      {
      }

      #region IDisposable Support

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
             // Unsubscribes before MVVM Light's Cleanup so no further notification events reach
             // this view model.
             this.Notification.PropertyChanged -= OnNotificationPropertyChanged;
             Cleanup();
         }
      }
      #endregion
   }
}
