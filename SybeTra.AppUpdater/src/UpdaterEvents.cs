/*
 * Event signatures Updater raises, each passing the Updater itself as sender.
 */
namespace SybeTra.AppUpdater
{
    public delegate void UpdateDetected(object sender);

    public delegate void CheckProcessStarted(object sender);

    public delegate void CheckProcessFinished(object sender);
}
