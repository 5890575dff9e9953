/*
 * Platform values that select which entry Updater requests from the feed.
 */
namespace SybeTra.AppUpdater.AppCast
{
    public enum SupportedOS
    {
        None,
        Win32,
        Win64
    }
}
