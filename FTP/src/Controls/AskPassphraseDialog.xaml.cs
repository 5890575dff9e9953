using System.Windows;

namespace FTP.Controls
{
    /// <summary>
    /// Asks for the passphrase of a private key (AskPassphraseViewModel).
    /// </summary>
    public partial class AskPassphraseDialog : DpiAwareWindow
    {
        public AskPassphraseDialog()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
