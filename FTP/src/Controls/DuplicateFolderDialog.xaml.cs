namespace FTP.Controls
{
    /// <summary>
    /// Asks whether a folder is merged into the folder of the same name (DuplicateFolderDialogViewModel).
    /// </summary>
    public partial class DuplicateFolderDialog : DpiAwareWindow
    {
        public DuplicateFolderDialog()
        {
            InitializeComponent();
        }
    }
}
