namespace FTP.Controls
{
    /// <summary>
    /// Registers a licence key (LicenseViewModel).
    /// </summary>
    public partial class RegisterApplication : DpiAwareWindow
    {
        public RegisterApplication()
        {
            InitializeComponent();
        }
    }
}
