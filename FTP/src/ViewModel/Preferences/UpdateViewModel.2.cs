/*
 * Backs the update pane of the preferences and builds an updater from the configured feed URL and
 * the running assembly's location. It shows the last check time and the automatic-check switch,
 * both taken from the updater's configuration. A check runs only through CheckForUpdateCommand,
 * and when the updater reports that the check has finished, LastUpdateTime is announced so the
 * shown time refreshes.
 */
using SybeTra.AppUpdater;
using SybeTra.Mvvm.Commands;
using FTP.Resources.Local;
using FTP.Settings;
using System;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace FTP.ViewModel.Preferences
{
    public class UpdateViewModel : PaneViewModel
    {
        private RelayCommand _checkForUpdateCommand;
        private Updater _updater;

        public UpdateViewModel()
        {
            Name = Strings.options_updateTitle;
            Information = Strings.options_updateInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_update.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_update_over.png";

            _updater = new Updater(Properties.Settings.Default.UpdateFeedUrl,
                                   Assembly.GetExecutingAssembly().Location,
                                   ConfigurationType.Steed);

            // The flag follows OS bitness, not process bitness: a 32-bit process on 64-bit Windows
            // still sets it to true.
            _updater.X64Installer = Environment.Is64BitOperatingSystem;
            // Replaces the updater's configuration with one read from the same assembly location;
            // LastUpdateTime and EnableCheckForUpdate both read from this object.
            _updater.Configuration = new SteedConfiguration(Assembly.GetExecutingAssembly().Location);
            _updater.CheckProcessFinished += Updater_CheckProcessFinished;
        }

        public string LastUpdateTime
        {
            get
            {
                // DateTime.MinValue marks that no check has happened, and it is shown with the
                // never-checked text instead of a date.
                if (_updater.Configuration.LastCheckTime == DateTime.MinValue)
                    return string.Format(Strings.options_lastCheckForUpdate, Strings.options_neverCheckedForUpdate);

                return string.Format(Strings.options_lastCheckForUpdate, _updater.Configuration.LastCheckTime.ToLocalTime().ToString());
            }
        }

        public Boolean EnableCheckForUpdate
        {
            get { return _updater.Configuration.CheckForUpdate; }
            set
            {
                // The value is stored through SetCheckForUpdate rather than a property setter,
                // then announced by hand.
                _updater.Configuration.SetCheckForUpdate(value);
                OnPropertyChanged("EnableCheckForUpdate");
            }
        }

        public Boolean SendAnonymousData
        {
            get { return false; }
            set { }
        }

        public RelayCommand CheckForUpdateCommand
        {
            get { return _checkForUpdateCommand ?? (_checkForUpdateCommand = new RelayCommand(() => CheckForUpdate(), () => true)); }
        }

        void Updater_CheckProcessFinished(object sender)
        {
            OnPropertyChanged("LastUpdateTime");
        }

        private void CheckForUpdate()
        {
            // Get application icon
            IconBitmapDecoder _steedIcon = new IconBitmapDecoder(new Uri("pack://application:,,/Resources/Icons/steed.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
            // The icon is decoded on every check and the frame at index 1 is handed to the
            // updater, so the icon file must hold at least two frames.
            _updater.AppIcon = _steedIcon.Frames[1];

            _updater.CheckForUpdate();
        }
    }
}
