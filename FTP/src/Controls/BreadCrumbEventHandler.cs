/*
 * Declares a breadcrumb event delegate and an instant-or-delayed search mode.
 */
namespace FTP.Controls
{
    public delegate void BreadCrumEventHandler(object sender, BreadCrumbEventArgs e);

    public enum SearchMode
    {
        Instant,
        Delayed
    }
}
