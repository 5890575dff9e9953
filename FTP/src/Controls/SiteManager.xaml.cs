using System.Windows;
using FTP.ViewModel.SiteManager;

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

        /// <summary>
        /// A pasted address that the quick-connect form accepts fills the form instead of being pasted as is.
        /// </summary>
        private void Url_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text != null && ((ProtocolViewModel)((FrameworkElement)sender).DataContext).CanPasteUrl(text))
                e.CancelCommand();
        }
    }
}
