/*
 * Modal prompt asking whether to check for updates automatically. It shows the application's icon
 * and returns the user's choice through DialogResult: true to check, false not to.
 */
using System.Windows;
using System.Windows.Media;
using SybeTra.AppUpdater.Properties;

namespace SybeTra.AppUpdater.UI
{
    /// <summary>
    /// Interaction logic for AskForUpdate.xaml
    /// </summary>
    public partial class AskForUpdate
    {
        public AskForUpdate()
        {
            InitializeComponent();
        }

        public AskForUpdate(string applicationName,ImageSource appIcon) 
            : this()
        {
            ApplicationIcon.Source = appIcon;
            // The resource format string gets the application name as both its first and second
            // argument.
            Info.Text = string.Format(Properties.Resources.askCheckAutomaticallyInfo,applicationName,applicationName);
        }

        private void CheckButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void DontCheckButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
