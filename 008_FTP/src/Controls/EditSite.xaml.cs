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
    }
}
