/*
 * Supplies the About pane of the preferences window: its title, info text and icons, the licence
 * text from the application resources, the path of a licence HTML file beside the running
 * executable, and a localized version string.
 */
using FTP.Properties;
using FTP.Resources.Local;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FTP.ViewModel.Preferences
{
    public class AboutViewModel : PaneViewModel
    {
        private string _aboutText;

        public AboutViewModel()
            : base()
        {
            Name = Strings.options_aboutTitle;
            Information = Strings.options_aboutInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_info.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_info_over.png";

            AboutText = Properties.Resources.Licences;
        }

        public string Source
        {
            get
            {
                // Uses the entry assembly's folder, so the file is found next to the executable
                // whatever the working directory is.
                string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                return Path.Combine(path, "Resources\\Licences.html");
            }
        }

        public string Version
        {
            get
            {
                // Read from the file version resource of this assembly's file, then placed into
                // the localized version format.
                string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
                return string.Format(Strings.options_version, version);
            }
        }

        public string AboutText
        {
            get { return _aboutText; }
            set { _aboutText = value; }
        }
    }
}
