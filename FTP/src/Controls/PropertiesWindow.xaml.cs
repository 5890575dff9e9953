namespace FTP.Controls
{
    /// <summary>
    /// The name, details and permissions of a file or folder (PropertiesViewModel).
    /// </summary>
    public partial class PropertiesWindow : DpiAwareWindow
    {
        public PropertiesWindow()
        {
            InitializeComponent();
        }
    }
}
