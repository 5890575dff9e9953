namespace FTP.Controls
{
    /// <summary>
    /// The status bar of a tab, a view of StatusBarViewModel.
    /// </summary>
    public partial class StatusBar
    {
        public StatusBar()
        {
            InitializeComponent();
        }
    }
}
