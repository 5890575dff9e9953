/*
 * Manages the bookmarks pane: linking a backup service, unlinking it, and importing bookmarks from
 * other applications. A login command picks a service from the factory and obtains an
 * authorization code: for Dropbox through a browser followed by the confirm button or a callback
 * message, for OneDrive through a modal browser window. FinishServiceAuth then exchanges the code
 * for a token on a background worker. Success stores token, secret and service identifier in the
 * settings and requests a bookmark sync; failure or cancellation clears them. One import view
 * model, started at construction, supplies the pane's bookmark count and backs each import dialog.
 */
using SybeTra.Mvvm;
using SybeTra.Mvvm.Commands;
using Microsoft.WindowsAPICodePack.Dialogs;
using FTP.Controls;
using FTP.Messages;
using FTP.Properties;
using FTP.Resources.Local;
using FTP.Shared;
using FTP.ViewModel.General;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using LocalStrings = FTP.Managers.LocalizationManager;
using IService = FTP.Managers.Service;
using ServiceFactory = FTP.Managers.ServiceFactory;
using OneDriveService = FTP.Managers.OneDriveService;

namespace FTP.ViewModel.Preferences
{
    public class BookmarksViewModel : PaneViewModel
    {
        #region Fields
        // Flags
        private bool _isProcessing;
        /// <summary>
        /// Mirrors the saved BackupBookmarksOnline setting at construction; changed through its
        /// property so the bound view is notified.
        /// </summary>
        private bool _backupBookmarksActivated;
        /// <summary>
        /// Read by ShowConfirm; set true by the Dropbox login and false again by the OneDrive login
        /// and when the token request starts.
        /// </summary>
        private bool _showConfirmButton;

        // To use
        private IService _service;

        // Properties for Bindings/Notifications
        private RelayCommand _dropboxCommand;
        private RelayCommand _oneDriveCommand;
        private RelayCommand _confirmCommand;
        private RelayCommand _disconnectCommand;
        private RelayCommand _importBookmarksCommand;
        /// <summary>
        /// Created once in the constructor and shared by every import dialog, so the count shown in
        /// the pane and the dialog's state come from the same instance.
        /// </summary>
        private ImportBookmarksViewModel _ibvm;
        #endregion

        #region Construction
        public BookmarksViewModel()
            : base()
        {
            Name = Strings.options_bookmarksTitle;
            Information = Strings.options_bookmarksInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_bookmarks.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_bookmarks_over.png";

            _isProcessing = false;
            BackupBookmarksActivated = Settings.Default.BackupBookmarksOnline;
            _showConfirmButton = false;
            SetupSyncStatus = Strings.options_setupSyncInProgress;

            // Lets a Dropbox authorization code arrive from elsewhere in the application; the
            // handler ignores it unless _service holds a Dropbox service from a login begun here.
            SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<DropboxCallbackMessage>(this, OnDropboxCallback);

            _ibvm = new ImportBookmarksViewModel();
            _ibvm.PropertyChanged += ImportBookmarksViewModel_PropertyChanged;
            // Started here, before any dialog opens, so ImportBookmarksInfo can report
            // NumberOfBookmarks while the pane is shown.
            _ibvm.Start();
        }

        public BookmarksViewModel(DpiAwareWindow associatedWindow)
            : this()
        {
            AssociatedWindow = associatedWindow;
            // Only this constructor hooks DPI changes; the handler re-evaluates
            // TextFormattingMode.
            AssociatedWindow.DpiChanged += AssociatedWindow_DpiChanged;
        }
        #endregion

        #region Properties
        public DpiAwareWindow AssociatedWindow { get; }
        public TextFormattingMode TextFormattingMode
        {
            get
            {
                // Needs AssociatedWindow, which the parameterless constructor leaves null. A
                // Scaling of exactly 100 gives Display formatting; any other value, e.g. 125,
                // gives Ideal.
                if (AssociatedWindow.Scaling == 100)
                {
                    return TextFormattingMode.Display;
                }

                return TextFormattingMode.Ideal;
            }
        }

        public string ImportBookmarksInfo
        {
            get
            {
                // With 12 importable bookmarks the count is formatted into the message; with 0 the
                // count-free text is shown.
                if (_ibvm.NumberOfBookmarks > 0)
                {
                    return string.Format(Strings.options_importXBookmarksInfo, _ibvm.NumberOfBookmarks);
                }
                else
                {
                    return Strings.options_importBookmarksInfo;
                }
            }
        }

        public string BookmarksBackedUp
        {
            get
            {
                // An empty identifier means no service is linked and gives an empty string;
                // otherwise the factory is asked for the service only to read its display name.
                if (!string.IsNullOrEmpty(Settings.Default.BackupServiceIdentifier))
                {
                    var service = ServiceFactory.ForIdentifier(Settings.Default.BackupServiceIdentifier);
                    return string.Format(Strings.options_bookmarksBackup, service.DisplayName);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Deal with animation and status information during setup.
        /// </summary>
        public bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                // Assigning the current value raises no notification.
                if (_isProcessing == value)
                    return;

                _isProcessing = value;

                OnPropertyChanged("IsProcessing");
            }
        }

        /// <summary>
        /// States if backup service is connected or not.
        /// </summary>
        public bool BackupBookmarksActivated
        {
            get { return _backupBookmarksActivated; }
            set
            {
                if (_backupBookmarksActivated == value)
                    return;

                _backupBookmarksActivated = value;

                OnPropertyChanged("BackupBookmarksActivated");
                // BookmarksBackedUp depends on the stored service identifier, which is written or
                // cleared alongside this flag, so its text is refreshed here too.
                OnPropertyChanged("BookmarksBackedUp");
            }
        }

        /// <summary>
        /// States if confirm button should be shown or not.
        /// </summary>
        public bool ShowConfirm
        {
            get { return _showConfirmButton; }
            // The setter discards the value; visibility follows _showConfirmButton only, which the
            // login and token steps set and announce themselves.
            set { return; }
        }

        /// <summary>
        /// Informative text about the current status during sync.
        /// </summary>
        public string SetupSyncStatus { get; private set; }

        /// <summary>
        /// Dropbox integration command.
        /// </summary>
        public RelayCommand DropboxCommand
        {
            get
            {
                // Created on first read and reused afterwards; the can-execute delegate always
                // returns true, so this command, like the others below, is never disabled.
                if (_dropboxCommand == null)
                {
                    _dropboxCommand = new RelayCommand(() => LoginDropbox(), () => true);
                }

                return _dropboxCommand;
            }
        }

        public RelayCommand OneDriveCommand
        {
            get
            {
                if (_oneDriveCommand == null)
                {
                    _oneDriveCommand = new RelayCommand(() => LoginOneDrive(), () => true);
                }

                return _oneDriveCommand;
            }
        }

        public RelayCommand ConfirmCommand
        {
            get
            {
                if (_confirmCommand == null)
                {
                    _confirmCommand = new RelayCommand(() => FinishServiceAuth(), () => true);
                }

                return _confirmCommand;
            }
        }

        public RelayCommand DisconnectCommand
        {
            get
            {
                if (_disconnectCommand == null)
                {
                    _disconnectCommand = new RelayCommand(() => Disconnect(), () => true);
                }

                return _disconnectCommand;
            }
        }

        public RelayCommand ImportBookmarksCommand
        {
            get
            {
                if (_importBookmarksCommand == null)
                {
                    _importBookmarksCommand = new RelayCommand(() => 
                    {
                        StartImportBookmarks();
                    }, () => true);
                }

                return _importBookmarksCommand;
            }
        }
        #endregion

        #region Methods
        private void AssociatedWindow_DpiChanged(object sender, System.EventArgs e)
        {
            // TextFormattingMode is computed from the current scaling, so a notification is all
            // bindings need to read it again.
            OnPropertyChanged("TextFormattingMode");
        }

        private void OnDropboxCallback(DropboxCallbackMessage m)
        {
            // Only a code for a Dropbox sign-in started here is taken; it is exchanged for the token
            // (oauth v2) as the confirm button does.
            if (string.IsNullOrEmpty(m.code) || !(_service is FTP.Managers.DropboxService))
            {
                return;
            }
            (_service as FTP.Managers.DropboxService).AccessCode = m.code;
            // Saved at once, whether or not the token exchange that follows succeeds.
            Settings.Default.OAuthVersion = 2;
            Settings.Default.Save();

            FinishServiceAuth();
        }

        private void LoginDropbox()
        {
            // Sets the busy state and replaces _service, which the confirm, callback, token
            // request and saving steps all read. The method returns after opening the browser; the
            // flow continues only when Confirm is pressed or a callback message arrives.
            IsProcessing = true;

            _service = ServiceFactory.ForIdentifier("dropbox");

            // Update status
            SetupSyncStatus = Strings.options_setupSyncInProgress;
            OnPropertyChanged("SetupSyncStatus");

            // Only need the confirm button for dropbox
            _showConfirmButton = true;
            OnPropertyChanged("ShowConfirm");

            // Open web browser to let user authorize Steed, use oauth v2
            ShellExtensions.OpenWebBrowser(_service.ServiceTokenUrl);
        }

        private void LoginOneDrive()
        {
            // Unlike Dropbox, the whole sign-in happens in a modal browser window, so no confirm
            // button is shown and this method blocks until that window closes.
            IsProcessing = true;

            _service = ServiceFactory.ForIdentifier("onedrive");

            SetupSyncStatus = Strings.options_setupSyncInProgress;
            OnPropertyChanged("SetupSyncStatus");

            _showConfirmButton = false;
            OnPropertyChanged("ShowConfirm");

            var browser = new BrowserWindow { Owner = Application.Current.MainWindow };

            browser.ShowDialog(_service.ServiceTokenUrl);
            // A non-empty Result is taken as the authorization code and exchanged at once; a null
            // or empty one ends processing and clears any stored backup link through Disconnect.
            if (!string.IsNullOrEmpty(browser.Result))
            {
                (_service as OneDriveService).AccessCode = browser.Result;

                FinishServiceAuth();
            }
            else
            {
                IsProcessing = false;
                Disconnect();
            }
        }

        /// <summary>
        /// With clear true, all four backup settings are blanked and backup is turned off. With
        /// false, token, secret and identifier are copied from _service, which must already have
        /// completed RequestAccessToken. Both paths persist immediately with Settings.Save.
        /// </summary>
        private void SaveAccessToken(bool clear)
        {
            if (clear)
            {
                Settings.Default.BackupBookmarksOnline = false;
                Settings.Default.BackupBookmarksUserToken = string.Empty;
                Settings.Default.BackupBookmarksUserSecret = string.Empty;
                Settings.Default.BackupServiceIdentifier = string.Empty;
            }
            else
            {
                Settings.Default.BackupBookmarksOnline = true;
                Settings.Default.BackupBookmarksUserToken = _service.AccessToken;
                Settings.Default.BackupBookmarksUserSecret = _service.AccessSecret;
                Settings.Default.BackupServiceIdentifier = _service.Identifier;
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// Runs when the background worker finishes; e.Error holds any exception thrown by
        /// RequestAccessToken in GetAccessToken. On error the stored link is cleared, processing
        /// stops and an error dialog is shown.
        /// </summary>
        private void GetAccessTokenCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e != null && e.Error != null)
            {
                IsProcessing = false;
                Disconnect();

                var mainWindow = Application.Current.MainWindow;
                foreach (Window window in Application.Current.Windows)
                {
                    if (window is PreferencesWindow)
                    {
                        break;
                    }
                }

                // Error or user aborted
                DialogService ds = new DialogService();
                ds.ShowTaskDialog(
                    Strings.messageBox_cannotSetupSyncInstruction,
                    Strings.messageBox_errorTitle,
                    Strings.messageBox_cannotSetupSyncText,
                    TaskDialogStandardButtons.Ok,
                    TaskDialogStandardIcon.Error, null);
            }
            else
            {
                // On a reconnect, we want to clear the current bookmarks on next connection
                bool forceReplace = Settings.Default.BackupBookmarksOnline;

                // Keep the access token in backups
                SaveAccessToken((e != null && e.Error != null));

                // Force immediate sync
                BackupBookmarksActivated = true;
                IsProcessing = false;
                var replaceMessage = new StartBookmarkSyncMessage(forceReplace);
                SybeTra.Mvvm.Messenger.MessageAggregator.Default.Publish(replaceMessage);
            }
        }

        /// <summary>
        /// DoWork handler, so it runs on the worker thread: status text and the confirm button are
        /// updated from there, then the call to RequestAccessToken is made.
        /// </summary>
        private void GetAccessToken(object sender, DoWorkEventArgs e)
        {
            SetupSyncStatus = Strings.options_setupSyncInPending;
            OnPropertyChanged("SetupSyncStatus");

            _showConfirmButton = false;
            OnPropertyChanged("ShowConfirm");

            _service.RequestAccessToken();
        }

        private void FinishServiceAuth()
        {
            // A new worker for each attempt. BackgroundWorker raises RunWorkerCompleted through
            // the synchronization context of the thread that called RunWorkerAsync.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += GetAccessToken;
            worker.RunWorkerCompleted += GetAccessTokenCompleted;
            worker.RunWorkerAsync();
        }

        private void Disconnect()
        {
            // The credentials are cleared first, so when the flag change below notifies
            // BookmarksBackedUp, it reads an empty identifier and returns an empty string.
            SaveAccessToken(true);

            BackupBookmarksActivated = false;
        }

        private void StartImportBookmarks()
        {
            // A new dialog each time, bound to the shared _ibvm. Start is called again before the
            // modal ShowDialog, which blocks until the dialog closes.
            var dialog = new ImportBookmarks();
            _ibvm.AssociatedWindow = dialog;
            dialog.DataContext = _ibvm;
            dialog.Owner = Application.Current.MainWindow;

            _ibvm.Start();
            dialog.ShowDialog();

            // Only when this dialog run imported something are other parts of the application
            // asked to reload bookmarks.
            if (_ibvm.HasImportedBookmarks)
            {
                var msg = new RefreshBookmarksMessage();
                SybeTra.Mvvm.Messenger.MessageAggregator.Default.Publish(msg);
            }
        }

        private void ImportBookmarksViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the import view model's Applications is the trigger used to refresh the
            // count text.
            if (e.PropertyName == "Applications")
            {
                OnPropertyChanged("ImportBookmarksInfo");
            }
        }
        #endregion

        /// <summary>
        /// Deletes resources used by the view model.
        /// </summary>
        protected override void OnDispose()
        {
            // Detaches from the shared import view model so its changes no longer reach this
            // instance.
            _ibvm.PropertyChanged -= ImportBookmarksViewModel_PropertyChanged;
        }
    }
}
