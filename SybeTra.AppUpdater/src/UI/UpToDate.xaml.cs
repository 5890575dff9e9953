/*
 * Shows the user that no newer version of the application was found. The parameterized constructor
 * builds the window first, then fills the icon and the three texts from resource format strings
 * with the application name. The OK button just closes the window.
 */
using System.Windows;
using System.Windows.Media;

namespace SybeTra.AppUpdater.UI
{
    public partial class UpToDate : Window
    {
        #region Constructors

        public UpToDate()
        {
            InitializeComponent();
        }

        public UpToDate(string applicationName, ImageSource appIcon)
            : this()
        {
            // The ": this()" chain runs InitializeComponent first, so ApplicationIcon, Header and
            // Info exist before they are assigned.
            ApplicationIcon.Source = appIcon;
            Title = string.Format(Properties.Resources.upToDate, applicationName);
            Header.Text = string.Format(Properties.Resources.upToDateInfo, applicationName);
            Info.Text = string.Format(Properties.Resources.noUpdateFound, applicationName);
        }

        #endregion

        #region Events Handlers

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
