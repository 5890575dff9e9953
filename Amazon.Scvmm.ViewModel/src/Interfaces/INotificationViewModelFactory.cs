namespace Amazon.Scvmm.ViewModel.Interfaces
{
    using Amazon.Scvmm.Model.Interfaces;
    using Amazon.Scvmm.ViewModel.Notifications;

    /// <summary>
    /// Turns model-level notifications into view models the notification center can display.
    /// </summary>
    public interface INotificationViewModelFactory
    {
        /// <summary>
        /// Create the corresponding ViewModel for a given notification
        /// </summary>
        /// <param name="notification">Notification that will be transformed to a ViewModel</param>
        /// <returns>ViewModel for the given notification</returns>
        NotificationBaseViewModel CreateNotificationViewModel(INotification notification);
    }
}
