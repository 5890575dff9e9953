using System.Windows;
using FTP.ViewModel.SiteManager;

namespace FTP.Controls
{
    /// <summary>
    /// The editor of a new or saved site (EditSiteViewModel).
    /// </summary>
    public partial class EditSite
    {
        public EditSite()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A pasted address that the editor accepts fills the form instead of being pasted as is.
        /// </summary>
        private void Url_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text != null && ((EditSiteViewModel)DataContext).CanPasteUrl(text))
                e.CancelCommand();
        }
    }
}
