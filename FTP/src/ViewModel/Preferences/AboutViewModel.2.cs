namespace FTP.ViewModel.Preferences
{
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using FTP.Resources.Local;

    /// <summary>
    /// About preference view model.
    /// </summary>
    public class AboutViewModel : PaneViewModel
    {
        private string _aboutText;

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutViewModel"/> class.
        /// </summary>
        public AboutViewModel()
        {
            Name = Strings.options_aboutTitle;
            Information = Strings.options_aboutInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_info.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_info_over.png";

            // The text is read once when the pane is created; AboutText raises no change
            // notification.
            AboutText = Properties.Resources.Licences;
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        public string Source
        {
            get
            {
                // The licences page is expected in a Resources folder next to the entry
                // executable.
                return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Resources\\Licences.html";
            }
        }

        /// <summary>
        /// Gets the version of the executable.
        /// </summary>
        public string Version
        {
            get
            {
                // The version is the file version of the executing assembly, not its assembly
                // version.
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                return string.Format(Strings.options_version, version);
            }
        }

        /// <summary>
        /// Gets or sets the about text.
        /// </summary>
        public string AboutText
        {
            get
            {
                return _aboutText;
            }

            set
            {
                _aboutText = value;
                return;
            }
        }
    }
}
