/*
 * Turns a model notification into the matching view model. It resolves the view model from the
 * Unity container obtained through the service locator, overriding the notification constructor
 * dependency with the given instance. The result is null whenever no view model is built.
 */
using System;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
using RelayParameterlessCommand = GalaSoft.MvvmLight.Command.RelayCommand<object>;
using GalaSoft.MvvmLight;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.ViewModel.Interfaces;
using Amazon.Scvmm.ViewModel.Notifications;

namespace Amazon.Scvmm.ViewModel.Implementations
{
   /// <summary>
   /// This factory creates the view models of notifications.
   /// </summary>
   public class NotificationViewModelFactory : INotificationViewModelFactory
   {
       public NotificationBaseViewModel CreateNotificationViewModel(INotification notification)
       {
           if (notification == null)
           {
               throw new ArgumentNullException("notification");
           }

           var container = ServiceLocator.Current.GetInstance<IUnityContainer>();

           NotificationBaseViewModel notificationVM = null;

           // Compares exact runtime types instead of using "is", so subclasses of
           // ErrorNotification or UpdateNotification, like any other type, fall through and return
           // null. An error notification without an exception also returns null, since
           // ExceptionNotificationViewModel's constructor rejects a missing exception.
           if (notification.GetType() == typeof(ErrorNotification))
           {
               if (notification.ErrorException != null)
               {
                   notificationVM = container.Resolve<ExceptionNotificationViewModel>(
                      new DependencyOverride<INotification>(notification));
               }
           }
           else if (notification.GetType() == typeof(UpdateNotification))
           {
               // The override targets UpdateNotification because that is the declared constructor
               // parameter type of UpdateNotificationViewModel. ExceptionNotificationViewModel
               // takes INotification instead.
               notificationVM = container.Resolve<UpdateNotificationViewModel>(new DependencyOverride<UpdateNotification>(notification));
           }

           return notificationVM;
       }
   }
}
