namespace FTP.Controls
{
    /// <summary>
    /// Imports the sites of another FTP client (ImportBookmarksViewModel).
    /// </summary>
    public partial class ImportBookmarks : DpiAwareWindow
    {
        public ImportBookmarks()
        {
            InitializeComponent();
        }
    }
}
