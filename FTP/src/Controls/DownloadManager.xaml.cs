namespace FTP.Controls
{
    /// <summary>
    /// The transfers of a tab, a view of DownloadManagerViewModel.
    /// </summary>
    public partial class DownloadManager
    {
        public DownloadManager()
        {
            InitializeComponent();
        }
    }
}
