using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.Controls;
using FTP.Data;
using FTP.Data.Connectors.Exceptions;
using FTP.Managers;
using FTP.Messages;
using FTP.Resources.Local;
using FTP.Shared;
using FTP.ViewModel.General;
using StatHat;

namespace FTP.ViewModel.SiteManager
{
    public class EditSiteViewModel : ViewModelBase
    {
        private Site _site;
        private Site _sourceSite;
        private GroupViewModel _selectedGroup;
        private Protocol _selectedProtocol;
        private string _localDirectory;
        private string _rootDirectory;
        private RelayCommand _browseCommand;
        private RelayCommand _saveSiteCommand;
        private RelayCommand _cancelCommand;

        #region Constructor
         public EditSiteViewModel(ViewModelBase masterViewModel)
        {
            _site = new Site();

            _site.KeepPassword = true;
            
            //By default, ftp mode is passive 
            _site.UsePassiveMode = true;
            
            MasterViewModel = masterViewModel;
            
            #region Set commands
            BrowseCommand = new RelayCommand(() => Browse(), () => true);
            SaveSiteCommand = new RelayCommand(() => SaveSite(), () => CanSaveSite());
            CancelCommand = new RelayCommand(() => Cancel(), () => true);
            #endregion
            
            CreateGroups();

            #region Set groups
            // With no groups the selection stays null, and CanSelectGroup is false until a group
            // exists.
            if (AllGroups.Count > 0)
                SelectedGroup = AllGroups.ElementAt(0);
            #endregion

            #region Set protocols
            SelectedProtocol = Protocols.ElementAt(0);
            #endregion
            
            #region Set messages subscriptions
            MessageAggregator.Default.Subscribe<GroupAddedMessage>(this, OnGroupAddedToRepository);
            MessageAggregator.Default.Subscribe<GroupRemovedMessage>(this, OnGroupRemovedFromRepository);
            #endregion
        }
        #endregion
        
        #region Source site
        /// <summary>
        /// Set-only: copies the edited site into the working _site and selects its group and
        /// protocol. SaveSite writes back into this object, so it must be set before saving or the
        /// copy there has no target.
        /// </summary>
        public Site SourceSite
        {
            set
            {
                _sourceSite = value;

                var found = false;
                foreach (var grp in AllGroups)
                {
                    // Compares by name with the group already selected, not with the source site's
                    // group, so this only re-finds the current selection in AllGroups. Needs
                    // SelectedGroup to be non-null.
                    if(grp.Name.Equals(SelectedGroup.Name))
                    {
                        SelectedGroup = grp;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    SelectedGroup = AllGroups.ElementAt(0);

                // Selected first so that a source protocol not in the list still leaves a valid
                // selection.
                SelectedProtocol = Protocols.ElementAt(0);
                
                // Select protocol.
                var sourceProtocol = ProtocolFactory.ForName(_sourceSite.Protocol);
                // The SelectedProtocol setter resets Port to the protocol default, so the protocol
                // is chosen before the port is copied from the source below.
                foreach (var ptc in Protocols)
                {
                    if (ptc.Equals(sourceProtocol))
                    {
                        SelectedProtocol = ptc;
                    }
                }
                
                // LocalDir and RootDir go through the properties so the backing fields and _site
                // stay the same.
                LocalDirectory = _sourceSite.LocalDir;
                RootDirectory = _sourceSite.RootDir;
                
                // Fill site with source site
                _site.EncryptedPassword = _sourceSite.EncryptedPassword;
                _site.Identifier = _sourceSite.Identifier;
                _site.KeepPassword = _sourceSite.KeepPassword;
                _site.Login = _sourceSite.Login;
                _site.Name = _sourceSite.Name;
                _site.Password = _sourceSite.Password;
                _site.Port = _sourceSite.Port;
                _site.Protocol = _sourceSite.Protocol;
                _site.SslMode = _sourceSite.SslMode;
                _site.Url = _sourceSite.Url;
                _site.UsePassiveMode = _sourceSite.UsePassiveMode;
                _site.KeyPath = _sourceSite.KeyPath;
                _site.KeepPassphrase = _sourceSite.KeepPassphrase;
                _site.EncryptedPassphrase = _sourceSite.EncryptedPassphrase;
                _site.Passphrase = _sourceSite.Passphrase;

                // Notify all
                OnPropertyChanged("Name");
                // The fields were written straight into _site, bypassing the setters, so bindings
                // must be told of each change here.
                OnPropertyChanged("Url");
                OnPropertyChanged("Port");
                OnPropertyChanged("Login");
                OnPropertyChanged("Password");
                OnPropertyChanged("DontSavePassword");
                OnPropertyChanged("UsePassiveMode");
                OnPropertyChanged("Ssl");
                OnPropertyChanged("KeyPath");
                OnPropertyChanged("HasSshKey");
            }
        }
        #endregion

        #region Properties (public)
        
        /// <summary>
        /// Site we are editing or creating.
        /// </summary>
        public Site Site
        {
            get { return _site; }
        }

        public bool CanSelectGroup
        {
            get { return AllGroups.Count > 1; }
        }

        /// <summary>
        /// All available groups.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GroupViewModel> AllGroups { get; private set; }

        
        /// <summary>
        /// All available protocols.
        /// </summary>
        public System.Collections.Generic.List<Protocol> Protocols
        {
            get
            {
                return ProtocolFactory.KnownProtocols.Where(ptc => ptc.GetType() != Protocol.Local.GetType()).ToList();
            }
        }

        public GroupViewModel SelectedGroup {
            get
            {
                return _selectedGroup;
            }
            set
            {
                if (_selectedGroup == value)
                    return;
                _selectedGroup = value;
                OnPropertyChanged("SelectedGroup");
            }
        }

       public Protocol SelectedProtocol {
            get
            {
                return _selectedProtocol;
            }
            set
            {
                if (_selectedProtocol == value)
                    return;
                _selectedProtocol = value;

                // Every protocol change overwrites the port with the protocol default, including
                // when a site is loaded or an address is pasted.
                Port = _selectedProtocol.DefaultPort;
                
                OnPropertyChanged("SelectedProtocolImage");
                OnPropertyChanged("DefaultPort");
                OnPropertyChanged("DefaultUrl");
                OnPropertyChanged("SelectedProtocol");
            }
        }

        public string Name
        {
            get { return _site.Name; }
            set {
                if (_site.Name == value)
                    return;
                _site.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string LocalDirectory
        {
            get { return _localDirectory; }
            set
            {
                _localDirectory = value;
                _site.LocalDir = _localDirectory;
                OnPropertyChanged("LocalDirectory");
            }
        }

        public string RootDirectory
        {
            get { return _rootDirectory; }
            set
            {
                _rootDirectory = value;
                _site.RootDir = _rootDirectory;
                OnPropertyChanged("RootDirectory");
            }
        }

        public SslMode Ssl
        {
            get { return _site.SslMode; }
            set
            {
                _site.SslMode = value;

                // Port follows the SSL mode: 21 for no or explicit SSL, 990 for implicit. A port
                // typed earlier is lost when the mode changes.
                if (_site.SslMode == SslMode.None ||_site.SslMode == SslMode.Explicit)
                    Port = 21;
                else
                    Port = 990;

                OnPropertyChanged("Ssl");
            }
        }

        public bool UsePassiveMode
        {
            get { return _site.UsePassiveMode; }
            set {
                _site.UsePassiveMode = value;
                OnPropertyChanged("UsePassiveMode");
            }
        }

        public bool DontSavePassword
        {
            get { return !_site.KeepPassword; }
            // The binding shows the opposite of KeepPassword. Choosing not to save also clears the
            // password held in memory.
            set {
                _site.KeepPassword = !value;
                if (!_site.KeepPassword)
                {
                    Password = null;
                }
                OnPropertyChanged("DontSavePassword");
            }
        }

        #region Default values
        public string SelectedProtocolImage
        {
            get { return SelectedProtocol.BigImage; }
        }

        public string DefaultUrl
        {
            get { return SelectedProtocol.DefaultUrl; }
        }

        public string DefaultPort
        {
            get { return SelectedProtocol.DefaultPort.ToString(); }
        }

        public string DefaultLocalPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            }
        }
        #endregion

        public string Url {
            get { return _site.Url; }
            set {
                if (value == _site.Url)
                    return;
                _site.Url = value;
                OnPropertyChanged("Url");
            }
        }

        public string Login {
            get { return _site.Login; }
            set {
                if (value == _site.Login)
                    return;
                _site.Login = value;
                OnPropertyChanged("Login");
            }
        }

        public string Password {
            get { return _site.Password; }
            set {
                if (value == _site.Password)
                    return;
                _site.Password = value;
                OnPropertyChanged("Password");
            }
        }

        public int Port {
            get { return _site.Port; }
            set {
                if (value == _site.Port)
                    return;
                _site.Port = value;
                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// True only for a non-empty path; an empty string counts as no key.
        /// </summary>
        public bool HasSshKey { get { return string.IsNullOrEmpty(_site.KeyPath) ? false : true; } }

        public string KeyPath 
        {
            get { return _site.KeyPath; }
            set { _site.KeyPath = value; }
        }

        public string Passphrase
        {
            get { return _site.Passphrase; }
            set { _site.Passphrase = value; }
        }

        #region Command
        public RelayCommand BrowseCommand
        {
            get { return _browseCommand; }
            set
            {
                if(_browseCommand == value)
                    return;
                _browseCommand = value;
                OnPropertyChanged("BrowseCommand");
            }
        }

        public RelayCommand SaveSiteCommand
        {
            get { return _saveSiteCommand; }
            set {
                if (_saveSiteCommand == value)
                    return;
                _saveSiteCommand = value;
                OnPropertyChanged("SaveSiteCommand");
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }
            set
            {
                if (_cancelCommand == value)
                    return;
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        private RelayCommand _selectKeyCommand;
        /// <summary>
        /// Gets SelectKeyCommand.
        /// </summary>
        public RelayCommand SelectKeyCommand
        {
            get
            {
                if (_selectKeyCommand == null)
                {
                    // Created on first access; the command is toggled by HasSshKey and runs as
                    // browse or remove.
                    _selectKeyCommand = new RelayCommand(() => BrowseOrRemoveKey(), () => true);
                }
                return _selectKeyCommand;
            }
        }
        
        #endregion

        #endregion

        #region Methods (public)

        /// <summary>
        /// Check if pasted text is *really* an Url. Change site infos accordingly.
        /// </summary>
        /// <param name="text">Pasted text</param>
        public bool CanPasteUrl(string text)
        {
            // Search an Url
            var indOfScheme = text.IndexOf("://");
            // Greater than zero, not >= 0, so a text starting with "://" is not read as having a
            // scheme. The protocol is switched before the regex is built, because UrlFormat comes
            // from SelectedProtocol.
            if(indOfScheme > 0)
            {
                // check if protocol is known
                var siteProt = ProtocolFactory.ForScheme(text.Substring(0, indOfScheme));
                if (siteProt != null)
                {
                    foreach (var ptc in Protocols)
                    {
                        if (ptc.Equals(siteProt))
                        {
                            SelectedProtocol = ptc;
                        }
                    }
                }
            }

            // Built from the protocol possibly just switched above; with no known scheme the
            // protocol already selected is used.
            var reg = new Regex(SelectedProtocol.UrlFormat);

            var m = reg.Match(text);

            // Counts as a pasted address only when the regex match spans the whole text; a partial
            // match leaves the fields cleared below and returns false. An empty text matches only
            // if the format allows an empty match.
            if (m.Length == text.Length)
            {
                // Setting Ssl changes Port (21 or 990), so it runs first and the port from the
                // match or the protocol default is applied after it.
                Ssl = SslMode.None;
                    
                Url = m.Groups["domain"].Value;

                Login = m.Groups["login"].Value;

                Password = m.Groups["pwd"].Value;

                if (!string.IsNullOrEmpty(m.Groups["port"].Value))
                    Port = Convert.ToInt32(m.Groups["port"].Value);
                    
                else
                {
                    Port = SelectedProtocol.DefaultPort;
                }
                // A scheme equal to the protocol's secure scheme switches to implicit SSL. Setting
                // Ssl resets Port to 990, so an explicit port from the text is applied again
                // afterwards.
                if (m.Groups["scheme"].Value == SelectedProtocol.SecureScheme)
                {
                    Ssl = SslMode.Implicit;
                    if (!string.IsNullOrEmpty(m.Groups["port"].Value))
                        Port = Convert.ToInt32(m.Groups["port"].Value);

                }

                // Cleared first so that an address without a path does not keep the root directory
                // of an earlier paste or of the source site.
                RootDirectory = null;
                if (!string.IsNullOrEmpty(m.Groups["path"].Value))
                {
                    RootDirectory = m.Groups["path"].Value;
                }
                return true;
            }

            // On a failed match every connection field is reset and Port becomes 0; SaveSite
            // replaces a zero port with the protocol default.
            Url = string.Empty;
            Login = string.Empty;
            Password = string.Empty;
            Ssl = SslMode.None;
            Port = 0;

            return false;
        }
        #endregion

        #region Methods (protected)
        
        protected override void OnDispose()
        {
            // Dispose groups
            foreach (var grp in AllGroups)
            {
                grp.Dispose();
            }
            // Groups are disposed before the list is cleared so none is left undisposed.
            AllGroups.Clear();
            
            // Remove commands
            BrowseCommand = null;
            SaveSiteCommand = null;
            CancelCommand = null;

            // Unsubscribe from all messages
            MessageAggregator.Default.Unsubscribe(this);
        }
        #endregion
        
        #region Methods (private)
        #region message subscription
        private void OnGroupAddedToRepository(GroupAddedMessage m)
        {
            CreateGroups();

            // Reselect group
            SelectedGroup = AllGroups.ElementAt(0);
            OnPropertyChanged("AllGroups");
            OnPropertyChanged("CanSelectGroup");
        }

        private void OnGroupRemovedFromRepository(GroupRemovedMessage m)
        {
            CreateGroups();

            // Reselect group
            SelectedGroup = AllGroups.Count > 0 ? AllGroups.ElementAt(0) : null;
            OnPropertyChanged("AllGroups");
            OnPropertyChanged("CanSelectGroup");
        }
        #endregion

        #region Create collections
        private void CreateGroups()
        {
            // Create groups view model
            var grps = LocalRepository.Instance.GetGroups().Where(grp => grp != LocalRepository.Instance.HistoryGroup).Select(grp => new GroupViewModel(grp)).ToList();

            if (AllGroups != null)
            {
                foreach (var oldGrp in AllGroups)
                {
                    oldGrp.Dispose();
                }
            }

            // A new collection is created, not refilled, so bindings need the AllGroups change
            // notice raised by the callers.
            AllGroups = new System.Collections.ObjectModel.ObservableCollection<GroupViewModel>(grps);
        }
        #endregion

        private void BrowseOrRemoveKey()
        {
            // With a key set the command removes it; without one it opens the file picker.
            if (HasSshKey)
            {
                KeyPath = string.Empty;
                OnPropertyChanged("HasSshKey");
            }
            else
            {
                OnPropertyChanged("HasSshKey");
                var ds = new DialogService();
                string keyFileName = null;
                ds.ShowOpenFile((res, fileName) =>
                                    {
                                        if (res == CommonFileDialogResult.Ok)
                                        {
                                            keyFileName = fileName;
                                        }
                                    });

                // Stays null unless the dialog returned Ok, so a cancelled dialog changes nothing.
                if(!string.IsNullOrEmpty(keyFileName))
                {
                    try
                    {
                        // Throws for a bad or protected key. KeyPath is only set once the key
                        // opens, so an unreadable file is never stored.
                        SshConnector.TryOpenKey(keyFileName);
                        KeyPath = keyFileName;
                    }
                    catch(ConnectorException cex)
                    {
                        // Errors are told apart by exact message text; any other connector message
                        // is shown and no key is set.
                        if (cex.Message.Equals("Invalid Ssh Private Key"))
                        {
                            ds.ShowTaskDialog(Strings.siteEditor_invalidPrivateKeyTitle, Strings.messageBox_errorTitle, Strings.siteEditor_invalidPrivateKeyInformation, TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning, null, null);
                        }
                        else if(cex.Message.Equals("Empty passphrase"))
                        {
                            var al = new AskPassphraseViewModel(keyFileName, true);
                            var ap = new AskPassphraseDialog();
                            al.AssociatedWindow = ap;
                            ap.Owner = Application.Current.MainWindow;
                            ap.DataContext = al;
                            ap.ShowDialog();
                            al.AssociatedWindow = null;
                            // A cancelled passphrase dialog clears key, passphrase and the keep
                            // flag together.
                            if(ap.DialogResult == false)
                            {
                                KeyPath = null;
                                Passphrase = null;
                                _site.KeepPassphrase = false;
                            }
                            else
                            {
                                KeyPath = keyFileName;
                                Passphrase = al.Passphrase;
                                // The passphrase is kept only when the user did not ask to be
                                // prompted each time.
                                _site.KeepPassphrase = !al.AskEachTime;
                            }
                        }
                        else
                        {
                            ds.ShowTaskDialog(Strings.siteEditor_invalidPrivateKeyTitle, Strings.messageBox_errorTitle, cex.Message, TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning, null, null);
                        }
                    }
                }
            }
            
            OnPropertyChanged("HasSshKey");
        }

        private void Browse()
        {
            var ds = new DialogService();
            ds.ShowFolderBrowser((res, fileName) =>
                                     {
                                         if (res == CommonFileDialogResult.Ok)
                                         {
                                             LocalDirectory = fileName;
                                         }
                                     });
        }

        private void SaveSite()
        {
            // Create an id for a new site
            if (_site.Identifier == Guid.Empty)
                _site.Identifier = Guid.NewGuid();

            // Just in case, this should not happen
            if (_site.Port == 0)
            {
                _site.Port = SelectedProtocol.DefaultPort;
                // For FTP the port follows the SSL mode, as in the Ssl setter, not just the
                // protocol default.
                if(SelectedProtocol.Equals(Protocol.Ftp))
                {
                    if (_site.SslMode == SslMode.None ||_site.SslMode == SslMode.Explicit)
                        Port = 21;
                    else
                        Port = 990;
                }
                
            }

            // Protocol
            _site.Protocol = _selectedProtocol.Identifier;
            
            // Not keeping the password means the plain password is cleared before it is copied to
            // the saved record.
            if (!_site.KeepPassword)
            {
                _site.Password = null;
            }

            // get source
            var theSite = _sourceSite;

            // A history entry is not edited in place; a copy is saved so the history item stays as
            // it was.
            if (_sourceSite is HistorySite)
            {
                theSite = new Site(_sourceSite);
            }

            // Fill the record
            theSite.EncryptedPassword = _site.EncryptedPassword;
            theSite.Identifier = _site.Identifier;
            theSite.KeepPassword = _site.KeepPassword;
            theSite.LocalDir = _site.LocalDir;
            theSite.Login = _site.Login;
            theSite.Name = _site.Name;
            theSite.Password = _site.Password;
            theSite.Port = _site.Port;
            theSite.Protocol = _site.Protocol;
            theSite.RootDir = _site.RootDir;
            theSite.SslMode = _site.SslMode;
            theSite.UsePassiveMode = _site.UsePassiveMode;
            theSite.KeepPassphrase = _site.KeepPassphrase;
            theSite.EncryptedPassphrase = _site.EncryptedPassphrase;
            theSite.Passphrase = _site.Passphrase;
            theSite.KeyPath = _site.KeyPath;
            
            // Azure and S3 ignore the typed address and always store the protocol's default
            // address.
            if (_selectedProtocol.Equals(Protocol.Azure) || _selectedProtocol.Equals(Protocol.S3))
            {
                theSite.Url = DefaultUrl;
            }
            else
            {
                theSite.Url = _site.Url;
            }



            // Search the group. Not so easy !
            Group foundGroup = null;
            foreach (var grp in AllGroups)
            {
                // Depends on Sites.Contains matching theSite. A new HistorySite copy or a new site
                // is in no group, so foundGroup is null and it is added to the chosen group.
                if (grp.Group.Sites.Contains(theSite))
                {
                    foundGroup = grp.Group;
                }
            }
            // Moves the site only when its group changed. RemoveSite failing, for example for a
            // site in no group, skips the removed notice but still adds it.
            if (foundGroup != SelectedGroup.Group) // Remove site from previous group and add to new one
            {
                // Remove site from current group
                if (LocalRepository.Instance.RemoveSite(theSite))
                {
                    // Save the new repo
                    LocalRepository.Instance.Save();

                    // Notify site is deleted
                    var m = new SiteRemovedMessage(this, foundGroup, theSite);
                    MessageAggregator.Default.Publish(m);
                }

                // Add site to new group
                LocalRepository.Instance.AddSite(theSite, SelectedGroup.Group);
            }
            // Save the new repo
            LocalRepository.Instance.Save();

            
            // Notify site is added
            var msg = new SiteAddedMessage(this, theSite);
            MessageAggregator.Default.Publish(msg);

            // Let's sync online
            var t = new StartBookmarkSyncMessage(Properties.Settings.Default.BackupBookmarksOnline);
            // Published after the repository save so the sync reads the saved bookmarks.
            MessageAggregator.Default.Publish(t);

            // Refresh the jumplist
            SiteJumpList.LoadFavoritesSitesToJumpList();

            // Notify edition is finished
            var me = new EditFinishedMessage(this, MasterViewModel);
            MessageAggregator.Default.Publish(me);

            // In a thread, increment statistics counter
            var stThread = new Thread(() => Post.EzCounter("STATHAT_KEY_PLACEHOLDER", "Steed - favourite saved", 1));
            // Runs on its own thread so the statistics request does not block the UI thread.
            stThread.Start();
        }

        private void Cancel()
        {
            // Notify edition is finished
            var me = new EditCanceledMessage(this, MasterViewModel);
            MessageAggregator.Default.Publish(me);
        }

        private bool CanSaveSite()
        {
            var ret = false;
            if (_site != null)
            {
                // Azure and S3 need a login and a name, plus a password unless it is set not to be
                // kept; the address is not checked because the default is used. Other protocols
                // need a name and an address.
                if (_selectedProtocol.Equals(Protocol.Azure)
                    || _selectedProtocol.Equals(Protocol.S3))
                {
                    ret = !string.IsNullOrEmpty(_site.Login) &&
                          !string.IsNullOrEmpty(_site.Name) &&
                          (!string.IsNullOrEmpty(_site.Password) ||
                           (string.IsNullOrEmpty(_site.Password) && !_site.KeepPassword));
                }
                else
                {
                    ret = !string.IsNullOrEmpty(_site.Name) && !string.IsNullOrEmpty(_site.Url);
                }
            }

            return ret;
        }
        #endregion
    }
}
