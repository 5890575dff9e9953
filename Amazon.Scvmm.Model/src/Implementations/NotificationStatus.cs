/*
 * Lists the states a notification can be in, including none.
 */
namespace Amazon.Scvmm.Model.Implementations
{
    public enum NotificationStatus
    {
        Working,
        Success,
        Failure,
        None
    }
}
