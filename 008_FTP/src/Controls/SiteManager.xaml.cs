namespace FTP.Controls
{
    /// <summary>
    /// The bookmarks of a tab that is not connected: quick connect, groups and sites, the site editor
    /// (SiteManagerViewModel).
    /// </summary>
    public partial class SiteManager
    {
        public SiteManager()
        {
            InitializeComponent();
        }
    }
}
