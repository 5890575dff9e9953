/*
 * Shows an update notification with its version link and a shortened version string, and always
 * passes true for HasMoreDetails.
 */
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Tools.Utilities.Logging;
using System;

namespace Amazon.Scvmm.ViewModel.Notifications
{
   public class UpdateNotificationViewModel : NotificationBaseViewModel
   {
      private const int VersionFieldsToDisplay = 2;

      public UpdateNotificationViewModel(ILogger logger, UpdateNotification update) : base(logger, update, true)
      {
      }

      protected UpdateNotification UpdateInformation
      {
         // The cast holds because the only constructor takes an UpdateNotification, which the base
         // class stores as Notification.
         get { return (UpdateNotification)this.Notification; }
      }


      public Uri VersionUri
      {
         get { return this.UpdateInformation.VersionUri; }
      }

      public string DisplayVersion
      {
         get { return this.UpdateInformation.AddinVersion.ToString(VersionFieldsToDisplay); }
      }
   }
}
