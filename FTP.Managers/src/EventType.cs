/*
 * Defines three severity levels for events: notice, warning and error.
 */
namespace FTP.Managers
{
    public enum EventType
    {
        notice,
        warning,
        error
    }
}
