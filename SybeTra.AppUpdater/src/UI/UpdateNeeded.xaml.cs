/*
 * Offers the user a newer version and records the choice. The constructor shows the release notes
 * page when a link exists, sets the icon and fills the texts from resource formats. Each button
 * sets DialogResult and Remind and flags _chooseButton before closing. Window_Closing treats any
 * other close as a request to be reminded later.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using SybeTra.AppUpdater.AppCast;
using Item = SybeTra.AppUpdater.AppCast.Item;

namespace SybeTra.AppUpdater.UI
{
    public partial class UpdateNeeded : Window
    {
        #region Private Fields

        /// <summary>
        /// Lets Window_Closing tell a button choice from closing the window some other way.
        /// </summary>
        private bool _chooseButton;

        #endregion

        #region Constructors

        public UpdateNeeded()
        {
            InitializeComponent();
        }

        public UpdateNeeded(Item lastVersion, string applicationName, string applicationVersion, ImageSource appIcon)
            : this()
        {
            if (!string.IsNullOrEmpty(lastVersion.ReleaseNotesLink))
            {
                Browser.Navigate(lastVersion.ReleaseNotesLink);
            }

            // A null icon leaves the image source from the XAML in place.
            if (appIcon != null)
            {
                ApplicationIcon.Source = appIcon;
            }

            Header.Text = string.Format(Properties.Resources.header, applicationName);
            Info.Text = string.Format(Properties.Resources.info, applicationName, lastVersion.Version, applicationVersion);
        }

        #endregion

        #region Properties

        /// <summary>
        /// True after Remind, or after closing without any button; false after Skip or Install.
        /// </summary>
        public bool Remind { get; private set; }

        #endregion

        #region Events Handlers

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            _chooseButton = true;
            DialogResult = false;
            Close();
        }

        private void RemindButton_Click(object sender, RoutedEventArgs e)
        {
            _chooseButton = true;
            DialogResult = false;
            Remind = true;
            Close();
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            _chooseButton = true;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// This also runs for the Close calls in the button handlers, so the flag check keeps their
        /// results.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_chooseButton)
            {
                DialogResult = false;
                Remind = true;
            }
        }

        #endregion
    }
}
