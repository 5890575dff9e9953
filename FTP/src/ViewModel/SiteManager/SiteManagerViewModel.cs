namespace FTP.ViewModel.SiteManager
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using Data;
    using Data.Connectors.Exceptions;
    using SybeTra.Mvvm;
    using SybeTra.Mvvm.Commands;
    using SybeTra.Mvvm.Messenger;
    using Managers;
    using Messages;
    using Resources.Local;
    using Shared;
    using GeneralViewModels = FTP.ViewModel.General;

    /// <summary>
    /// ViewModel für den Verbindungsmanager von Steed
    /// </summary>
    public class SiteManagerViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Die Seite, zu der eine Verbindung besteht.
        /// </summary>
        private Site _toConnect;

        /// <summary>
        /// Das Seitenviewmodel, zu dem eine Verbindung besteht.
        /// </summary>
        private SiteViewModel _connectingSite;

        /// <summary>
        /// ViewModel zum editieren von Seiten.
        /// </summary>
        private EditSiteViewModel _editSite;

        /// <summary>
        /// Command zum erstellen neuer Gruppen.
        /// </summary>
        private RelayCommand _addGroupCommand;

        /// <summary>
        /// Command zum Verbinden zu einer Seite.
        /// </summary>
        private RelayCommand<SiteViewModel> _connectCommand;

        /// <summary>
        /// Der Index der gerade ausgewählten Gruppe.
        /// </summary>
        private int _selectedIndex;

        /// <summary>
        /// Der Offset gerade ausgewählten Protokollgruppe.
        /// </summary>
        private int _selectedProtocolIndex;

        /// <summary>
        /// Der Bearbeitungs(An/Aus)-Schalter
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// Der Schalter, der erkennt, dass bereits eine Verbindung aufgebaut wird.
        /// </summary>
        private bool _isConnecting;

        /// <summary>
        /// Der Schalter, der erkennt, dass die Listenansicht an ist,
        /// </summary>
        private bool _isListViewMode;

        /// <summary>
        /// Der Schalter, der die Kachelansicht umschaltet.
        /// </summary>
        private bool _isTileViewMode;

        /// <summary>
        /// BookmarkSyncronization message id
        /// </summary>
        private Guid _currentBookmarkSyncronizationMessageId;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SiteManagerViewModel" /> class. 
        /// </summary>
        /// <param name="masterViewModel">
        /// The master view model.
        /// </param>
        public SiteManagerViewModel(ViewModelBase masterViewModel)
        {
            // This must be set first, because Synchronize, called further down, reads
            // MasterViewModel for the status bar.
            this.MasterViewModel = masterViewModel;

            // Prepare repository.
            var success = LocalRepository.Load(Tools.SteedApplicationDataFolder, Tools.BookmarksFile);
            // Path and name are set after Load. On a first run Save below writes to this location.
            LocalRepository.Instance.RepositoryPath = Tools.SteedApplicationDataFolder;
            LocalRepository.Instance.RepositoryName = Tools.BookmarksFile;

            // If file didn't exist yet, create structure.
            if (!success)
            {
                // Create default group if it didn't exist yet.
                LocalRepository.Instance.CreateDefaultGroups();
                LocalRepository.Instance.Save();
            }

            SiteJumpList.LoadFavoritesSitesToJumpList();
            // IsInSync follows the backup setting before the first Synchronize call.
            Synchronizer.Instance.IsInSync = Properties.Settings.Default.BackupBookmarksOnline;
            this.Synchronize();

            this.CreateGroups();
            this.CreateProtocols();
            this._editSite = new EditSiteViewModel(this);

            this.RegisterEvents();

            // Select first element as selected group.
            if (Properties.Settings.Default.DefaultBookmarkGroup.Equals(Guid.Empty))
            {
                this.SelectedIndex = 0;
            }
            else
            {
                // If no group matches the saved identifier, FirstOrDefault gives null and IndexOf
                // returns -1, so no group is selected.
                this.SelectedIndex =
                    this.AllGroups.IndexOf(
                        this.AllGroups.FirstOrDefault(g => g.Identifier.Equals(Properties.Settings.Default.DefaultBookmarkGroup)));
            }

            // Show listview if it has been chosen, otherwise let tileview appear.
            if (Properties.Settings.Default.SiteManagerListVisible)
            {
                // The fields are set directly, so construction neither saves the setting again nor
                // raises change notifications. Exactly one of the two flags is true.
                this._isListViewMode = true;
            }
            else
            {
                this._isTileViewMode = true;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the all groups.
        /// </summary>
        /// <value>
        /// The all groups.
        /// </value>
        public ObservableCollection<GroupViewModel> AllGroups { get; private set; }

        /// <summary>
        /// Gets or sets the protocols.
        /// </summary>
        /// <value>
        /// The protocols.
        /// </value>
        public ObservableCollection<ProtocolViewModel> Protocols { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsListViewMode.
        /// </summary>
        public bool IsListViewMode
        {
            get
            {
                return this._isListViewMode;
            }

            set
            {
                if (value == this._isListViewMode)
                {
                    return;
                }

                // Only true is acted on; setting false is ignored. The mode changes only when the
                // other flag is set to true, which keeps the two flags mutually exclusive.
                if (value)
                {
                    this._isListViewMode = value;
                    this._isTileViewMode = !value;
                    Properties.Settings.Default.SiteManagerListVisible = true;
                    Properties.Settings.Default.Save();
                    this.OnPropertyChanged("IsListViewMode");
                    this.OnPropertyChanged("IsTileViewMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsTileViewMode.
        /// </summary>
        public bool IsTileViewMode
        {
            get
            {
                return this._isTileViewMode;
            }

            set
            {
                if (value == this._isTileViewMode)
                {
                    return;
                }

                if (value)
                {
                    this._isTileViewMode = value;
                    this._isListViewMode = !value;
                    Properties.Settings.Default.SiteManagerListVisible = false;
                    Properties.Settings.Default.Save();
                    this.OnPropertyChanged("IsTileViewMode");
                    this.OnPropertyChanged("IsListViewMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected protocol index.
        /// </summary>
        /// <value>
        /// The selected protocol index.
        /// </value>
        public int SelectedProtocolIndex
        {
            get
            {
                return this._selectedProtocolIndex;
            }

            set
            {
                if (value == this._selectedProtocolIndex)
                {
                    return;
                }

                this._selectedProtocolIndex = value;
                this.OnPropertyChanged("SelectedProtocolIndex");
            }
        }

        /// <summary>
        /// Gets the edit site.
        /// </summary>
        /// <value>
        /// The edit site.
        /// </value>
        public EditSiteViewModel EditSite
        {
            get
            {
                return this._editSite;
            }
            set
            {
                if (value == this._editSite)
                {
                    return;
                }

                this._editSite = value;
                this.OnPropertyChanged("EditSite");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is editing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is editing; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditing
        {
            get
            {
                return this._isEditing;
            }

            set
            {
                if (value == this._isEditing)
                {
                    return;
                }

                this._isEditing = value;
                this.OnPropertyChanged("IsEditing");
            }
        }

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        /// <value>
        /// The selected index.
        /// </value>
        public int SelectedIndex
        {
            get
            {
                return this._selectedIndex;
            }

            set
            {
                // There is no equality check, so reassigning the same index after CreateGroups
                // rebuilt the list still notifies the view.
                this._selectedIndex = value;
                this.OnPropertyChanged("SelectedIndex");
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Gets the add group command.
        /// Creates a new group.
        /// </summary>
        /// <value>
        /// The add group command.
        /// </value>
        public RelayCommand AddGroupCommand
        {
            get
            {
                return this._addGroupCommand
                       ?? (this._addGroupCommand =
                           new RelayCommand(() => this.AddGroup(), () => true));
            }
        }

        /// <summary>
        /// Gets the connect command.
        /// Invokes the connection process.
        /// </summary>
        /// <value>
        /// The connect command.
        /// </value>
        public RelayCommand<SiteViewModel> ConnectCommand
        {
            get
            {
                return this._connectCommand
                       ?? (this._connectCommand =
                           new RelayCommand<SiteViewModel>(e => this.MouseDoubleClick(e), e => true));
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Synchronize the local repository with the remote respository in the web.
        /// </summary>
        public void Synchronize()
        {
            // Both handlers are detached before anything else, so repeated calls never leave a
            // handler attached twice.
            Synchronizer.Instance.Synchronized -= this.Synchronizer_Synchronized;
            Synchronizer.Instance.SynchronizationFailed -= this.Synchronizer_SyncFailed;
            if (Properties.Settings.Default.BackupBookmarksOnline)
            {
                // MasterViewModel is expected to be a ContentViewModel here, since its StatusBar
                // is where all status messages go.
                var cvm = this.MasterViewModel as GeneralViewModels.ContentViewModel;

                var smm = new StatusTextMessage(this, cvm.StatusBar, TextMessagePriority.Normal, Strings.statusMessage_startBookmarksSynchronization, TextMessageActionType.Add);
                // The id is kept so UpdateStatusMessage can later edit and remove this same status
                // bar entry.
                this._currentBookmarkSyncronizationMessageId = smm.Id;
                MessageAggregator.Default.Publish(smm);

                var csm = new ChangeStatusMessage(this, cvm.StatusBar, Status.Working);
                MessageAggregator.Default.Publish(csm);

                var service = ServiceFactory.ForIdentifier(Properties.Settings.Default.BackupServiceIdentifier);
                if (service != null)
                {
                    if (service is DropboxService && Properties.Settings.Default.OAuthVersion == 1)
                    {
                        var success = (service as DropboxService).UpdateToken(Properties.Settings.Default.BackupBookmarksUserToken, Properties.Settings.Default.BackupBookmarksUserSecret);
                        if (success)
                        {
                            Properties.Settings.Default.OAuthVersion = 2;
                            Properties.Settings.Default.BackupBookmarksUserToken = service.AccessToken;
                            Properties.Settings.Default.BackupBookmarksUserSecret = service.AccessSecret;
                            Properties.Settings.Default.Save();
                            // The version is now 2, so this second call takes the plain Connect
                            // and Sync branch instead of upgrading again.
                            this.Synchronize();
                        }
                        else
                        {
                            // When the token upgrade fails, online backup is switched off and the
                            // credentials are cleared, so later calls skip synchronization until
                            // it is set up again.
                            Properties.Settings.Default.BackupBookmarksOnline = false;
                            Properties.Settings.Default.BackupBookmarksUserToken = string.Empty;
                            Properties.Settings.Default.BackupBookmarksUserSecret = string.Empty;
                            Properties.Settings.Default.BackupServiceIdentifier = string.Empty;
                            Properties.Settings.Default.Save();
                            this.UpdateStatusMessage(Status.NotConnected, Strings.statusMessage_bookmarksSynchronizationFailed, true, 3);
                        }
                    }
                    else
                    {
                        service.Connect(Properties.Settings.Default.BackupBookmarksUserToken, Properties.Settings.Default.BackupBookmarksUserSecret);
                        Synchronizer.Instance.Sync(service);
                        // Whichever result event fires, its handler detaches both handlers, so one
                        // sync run reports at most one result.
                        Synchronizer.Instance.Synchronized += this.Synchronizer_Synchronized;
                        Synchronizer.Instance.SynchronizationFailed += this.Synchronizer_SyncFailed;
                    }
                }
                else
                {
                    // invalidate flag if no service exists with requested identifier
                    Properties.Settings.Default.BackupBookmarksOnline = false;
                    Properties.Settings.Default.BackupBookmarksUserToken = string.Empty;
                    Properties.Settings.Default.BackupBookmarksUserSecret = string.Empty;
                    Properties.Settings.Default.BackupServiceIdentifier = string.Empty;
                    Properties.Settings.Default.Save();
                    this.UpdateStatusMessage(Status.NotConnected, Strings.statusMessage_bookmarksSynchronizationFailed, true, 3);
                }
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn eine Verbindung ohne Fehler aufgebaut wurde.
        /// </summary>
        public void DidConnect()
        {
            if (this._toConnect != null)
            {
                // The flag is only cleared while a site is pending. DidConnect without a preceding
                // DoConnect leaves it as it is.
                this._isConnecting = false;
                if (this._connectingSite != null)
                {
                    this._connectingSite.IsConnecting = false;
                }

                // Connecting from a history entry does not add another history entry.
                if (!(this._toConnect is HistorySite))
                {
                    var connectingSite = this._toConnect;

                    // A site with an empty identifier is wrapped through a shallow copy; every
                    // other site is wrapped as it is.
                    if (this._toConnect.Identifier.Equals(Guid.Empty))
                    {
                        connectingSite = this._toConnect.ShallowCopy();
                    }

                    // Create a historysite.
                    var historySite = new HistorySite(connectingSite);

                    // Check wether it has been added or not
                    if (LocalRepository.Instance.AddHistorySite(historySite))
                    {
                        LocalRepository.Instance.Save();
                        var ssm = new SiteAddedMessage(this, historySite);
                        MessageAggregator.Default.Publish(ssm);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Fordert ggF. ein Passwort bei dem Benutzer an
        /// </summary>
        /// <param name="site">Die Seite, auf die verbunden werden soll</param>
        private void DoConnect(Site site)
        {
            // Passwords and passphrases from the dialogs are written only to siteToConnect, the
            // object sent in the message. The site passed in is left as it was.
            var siteToConnect = site.ShallowCopy();
            var shouldBeConnecting = true;

            // Wenn noch kein Passwort vorhanden ist, wird der Benutzer aufgefordert, ein Passwort einzugeben.
            if (!site.KeepPassword)
            {
                var apd = new Controls.AskPassword();
                var apvm = new GeneralViewModels.AskPasswordViewModel(site, apd);
                apd.DataContext = apvm;
                apd.Owner = Application.Current.MainWindow;
                apd.ShowDialog();

                // DialogResult is a nullable bool. Only an explicit false cancels; any other
                // result goes on with the entered password.
                if (apd.DialogResult == false)
                {
                    shouldBeConnecting = false;
                    this._isConnecting = false;
                    if (this._connectingSite != null)
                    {
                        this._connectingSite.IsConnecting = false;
                    }
                }
                else
                {
                    siteToConnect.Password = apvm.Password;
                }
            }

            // Only check key when wanted, and not after the password prompt was cancelled
            if (shouldBeConnecting && site.Protocol.Equals(Protocol.Sftp.Identifier) && !string.IsNullOrEmpty(site.KeyPath))
            {
                // Try opening key.
                try
                {
                    SshConnector.TryOpenKey(site.KeyPath);
                }
                catch (ConnectorException ex)
                {
                    // If it goes wrong due to an empty password show dialog.
                    if (ex.Message.Equals("Empty passphrase") && !site.KeepPassphrase)
                    {
                        var vm = new GeneralViewModels.AskPassphraseViewModel(site.KeyPath, false);
                        var ad = new Controls.AskPassphraseDialog();
                        vm.AssociatedWindow = ad;
                        ad.DataContext = vm;
                        ad.Owner = Application.Current.MainWindow;
                        ad.ShowDialog();
                        // The window reference is dropped once the dialog has closed.
                        vm.AssociatedWindow = null;

                        // Cancel if user declined
                        if (ad.DialogResult == false)
                        {
                            shouldBeConnecting = false;
                            this._isConnecting = false;
                            if (this._connectingSite != null)
                            {
                                this._connectingSite.IsConnecting = false;
                            }
                        }
                        else
                        {
                            siteToConnect.Passphrase = vm.Passphrase;
                        }
                    }
                }
            }

            if (shouldBeConnecting)
            {
                // The original site, not siteToConnect, is remembered for DidConnect, so the
                // history entry is built without the password or passphrase typed into the
                // dialogs.
                this._toConnect = site;
                // The message targets MasterViewModel, not this, so OnConnectSite here ignores it
                // and does not run DoConnect a second time.
                var csm = new ConnectSiteMessage(this, this.MasterViewModel, siteToConnect);
                MessageAggregator.Default.Publish(csm);
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn eine Nachricht vom Typ connectsitemessage gebroadcasted wird
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnConnectSite(ConnectSiteMessage m)
        {
            if (m.Target == this)
            {
                // Set passive mode flag
                m.ConnectSite.UsePassiveMode = Properties.Settings.Default.UsePassiveMode;
                this.DoConnect(m.ConnectSite);
            }
        }
        #region Callerfunktionen

        /// <summary>
        /// Wird aufgerufen, wenn ein doppelklick getätigt wurde.
        /// </summary>
        /// <param name="svm">Die Seite, bei der der doppelklick getätigt wurde</param>
        public void MouseDoubleClick(SiteViewModel svm)
        {
            // Only one connection can be started at a time. The flag is cleared again by
            // DidConnect, by OnDidNotConnect, or when a dialog in DoConnect is cancelled.
            if (!this._isConnecting)
            {
                svm.IsConnecting = true;
                this._connectingSite = svm;
                this._isConnecting = true;
                this.DoConnect(svm.Site);
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn eine Gruppe hinzugefügt werden soll.
        /// </summary>
        public void AddGroup()
        {
            // The new group is selected and opened for editing straight away so its default name
            // can be changed.
            var group = new Group(Strings.siteManager_newDirectory);
            var gm = this.AddGroup(group, this);
            gm.IsSelected = true;
            gm.IsEditing = true;
        }
        #endregion

        #region Helfer

        /// <summary>
        /// Raises the dispose event.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (var gvm in this.AllGroups)
            {
                gvm.Dispose();
            }
            this.AllGroups.Clear();

            foreach (var pvm in this.Protocols)
            {
                pvm.Dispose();
            }
            this.Protocols.Clear();

            this.EditSite.Dispose();
            // Synchronizer is a shared instance, so its events would otherwise keep this viewmodel
            // reachable and keep calling it after disposal.
            Synchronizer.Instance.Synchronized -= this.Synchronizer_Synchronized;
            Synchronizer.Instance.SynchronizationFailed -= this.Synchronizer_SyncFailed;
            MessageAggregator.Default.Unsubscribe(this);
        }

        /// <summary>
        /// Updates the status bar message.
        /// </summary>
        /// <param name="status">
        /// The status.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        /// <param name="finish">
        /// The finish.
        /// </param>
        /// <param name="delay">
        /// The delay in seconds.
        /// </param>
        private void UpdateStatusMessage(Status status, string message, bool finish = false, double delay = 1.0)
        {
            var cvm = MasterViewModel as GeneralViewModels.ContentViewModel;
            var csm = new ChangeStatusMessage(this, cvm.StatusBar, status);
            MessageAggregator.Default.Publish(csm);

            // The text replaces the entry created when synchronization started. It is identified
            // by the stored id.
            MessageAggregator.Default.Publish(StatusTextMessage.EditMessage(this, cvm.StatusBar, this._currentBookmarkSyncronizationMessageId, message));

            // should remove the last entry? (working->notconnected)
            if (finish)
            {
                // create task to clean up the statusbar
                Task.Factory.StartNew(
                    () =>
                    {
                        // Delay is in seconds; the sync callers pass 3. The wait runs on a pool
                        // thread so the UI is not blocked.
                        Thread.Sleep(TimeSpan.FromSeconds(delay));
                        
                        // Needs to be executed on mainthread as only the user interface thread is allowed to do that.
                        Tools.PerformOnMainThread(
                            () =>
                            {
                                // Hide the actual statusbar message (by removing the prepared blank line).
                                MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this, cvm.StatusBar, this._currentBookmarkSyncronizationMessageId));

                                // And change status back to idle.
                                csm = new ChangeStatusMessage(this, cvm.StatusBar, Status.Idle);
                                MessageAggregator.Default.Publish(csm);
                            });
                    });
            }
        }

        /// <summary>
        /// Syncronizer_s the sync failed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Synchronizer_SyncFailed(object sender, EventArgs e)
        {
            Synchronizer.Instance.Synchronized -= this.Synchronizer_Synchronized;
            Synchronizer.Instance.SynchronizationFailed -= this.Synchronizer_SyncFailed;
            this.UpdateStatusMessage(Status.NotConnected, Strings.statusMessage_bookmarksSynchronizationFailed, true, 3);
        }

        /// <summary>
        /// Syncronizer_s the synchronized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void Synchronizer_Synchronized(object sender, EventArgs e)
        {
            Synchronizer.Instance.Synchronized -= this.Synchronizer_Synchronized;
            Synchronizer.Instance.SynchronizationFailed -= this.Synchronizer_SyncFailed;
            this.UpdateStatusMessage(Status.Working, Strings.statusMessage_endBookmarksSynchronization, true, 3);

            // The index is restored only if it is still in range. For example, index 4 with 3
            // groups after the rebuild is not reassigned.
            var temp = this.SelectedIndex;

            this.CreateGroups();

            if (temp < this.AllGroups.Count)
            {
                this.SelectedIndex = temp;
            }
        }

        /// <summary>
        /// Called when [refresh bookmark].
        /// </summary>
        /// <param name="m">The m.</param>
        private void OnRefreshBookmarks(RefreshBookmarksMessage m)
        {
            var temp = this.SelectedIndex;

            this.CreateGroups();
            if (temp < this.AllGroups.Count)
            {
                this.SelectedIndex = temp;
            }
        }

        /// <summary>
        /// Called when [alter bookmark sync].
        /// </summary>
        /// <param name="m">The m.</param>
        private void OnStartBookmarkSync(StartBookmarkSyncMessage m)
        {
            Synchronizer.Instance.IsInSync = m.IsInSync;
            this.Synchronize();
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Verbindungsmanager den beenden-des-bearbeitens-Callback bekommt.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnEditorFinishEdit(EditFinishedMessage m)
        {
            if (m.Target == this)
            {
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Verbindungsmanager den abbrechen-des-bearbeitens-Callback bekommt.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnEditorCancelEdit(EditCanceledMessage m)
        {
            if (m.Target == this)
            {
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn in die Datenquelle eine neue Gruppe eingefügt wurde.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnGroupAddedToRepository(GroupAddedMessage m)
        {
            if (m.Target == this)
            {
                // Wenn eine Gruppe in dieser Sitzung eingefügt wurde, sollte sie ausgewählt sein.
                foreach (var gvm in this.AllGroups)
                {
                    // A target of this means AddGroup here already created the viewmodel, so it is
                    // only selected, not added again.
                    if (gvm.Group == m.AddedGroup && m.Target == this)
                    {
                        gvm.IsSelected = true;
                    }
                }
            }
            else
            {
                // Groups added elsewhere get a viewmodel with this site manager, as CreateGroups gives them.
                this.AddGroup(m.AddedGroup, this);
            }

            this.OnPropertyChanged("AllGroups");
        }

        /// <summary>
        /// Wird aufgerufen, wenn in der Datenquelle eine Gruppe entfernt wurde.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnGroupRemovedFromRepository(GroupRemovedMessage m)
        {
            // Zugehöriges Gruppenviewmodel suchen.
            GroupViewModel foundGroup = null;
            foreach (var gvm in this.AllGroups)
            {
                if (gvm.Group == m.RemovedGroup)
                {
                    foundGroup = gvm;
                }
            }

            // Falls die gelöschte Gruppe selektiert war, dann soll die zuerst vorhande Gruppe automatisch ausgewählt werden.
            var groupIndex = this.AllGroups.IndexOf(foundGroup);
            // IndexOf gives -1 when no viewmodel matched, so only a selection of -1 would be reset
            // in that case. The first group is chosen before the removal, while the removed entry
            // still holds its place.
            if (this.SelectedIndex == groupIndex)
            {
                this.SelectedIndex = 0;
            }

            // Aus der ObservableCollection entfernen
            if (foundGroup != null)
            {
                this.AllGroups.Remove(foundGroup);
            }

            this.OnPropertyChanged("AllGroups");
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Verbindungsmanager eine Nachricht zum bearbeiten einer Seite bekommt.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnEditSite(EditSiteMessage m)
        {
            if (m.Target == this)
            {
                this.IsEditing = true;
                this._editSite.SourceSite = m.EditSite;
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Verbindungsmanager eine Nachricht zum bearbeiten einer Gruppe bekommt.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnGroupEdited(GroupEditedMessage m)
        {
            // Edits made through this viewmodel are already shown, so only names changed elsewhere
            // are copied over.
            if (m.Target != this)
            {
                foreach (var gvm in this.AllGroups)
                {
                    if (gvm.Group == m.EditedGroup)
                    {
                        gvm.Name = m.EditedGroup.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Wird aufgerufen, wenn der Verbindungsmanager die Nachricht zum verschieben der Seite bekommt.
        /// </summary>
        /// <param name="m">Die Nachricht</param>
        private void OnMoveSite(MoveSiteMessage m)
        {
            // Verschieben einer Seite ist hier noetig, weil keine Seite an beliebiger Stelle einfachen eingefügt werden kann.
            // Vielmehr existieren die Objecte im ViewModel in verschiedenen Gruppen.
            // Daher wird das Entfernen der Seite aus der Gruppe im ViewModel erst im letzten Schritt angestoßen.
            if (m.Target == this)
            {
                var clone = m.Site.Site;
                if (m.Site.Site is HistorySite)
                {
                    // A history site is moved as a new Site built from it, so the history entry
                    // itself stays in place.
                    clone = new Site(m.Site.Site);
                }

                Group orig = null;

                // The last group whose Sites contain the site is taken as the source. It stays
                // null if none does.
                foreach (var gvm in this.AllGroups)
                {
                    if (gvm.Group.Sites.Contains(m.Site.Site))
                    {
                        orig = gvm.Group;
                    }
                }

                // Wenn es eine historysite war, muss sie nicht aus alle seiten des modells entfernt werden.
                if (!(m.Site.Site is HistorySite))
                {
                    // Aus dem Repository entfernen.
                    LocalRepository.Instance.RemoveSite(clone);
                    var srm = new SiteRemovedMessage(this, orig, clone);
                    MessageAggregator.Default.Publish(srm);
                }

                // In das Repository einfügen.
                LocalRepository.Instance.AddSite(clone, m.Group.Group);
                var ssm = new SiteAddedMessage(this, clone);
                MessageAggregator.Default.Publish(ssm);

                // Repository speichern
                LocalRepository.Instance.Save();

                // Save to remote if needed
                Synchronizer.Instance.IsInSync = Properties.Settings.Default.BackupBookmarksOnline;
                this.Synchronize();
            }
        }

        /// <summary>
        /// Called when [no actual connect].
        /// </summary>
        /// <param name="m">The m.</param>
        private void OnDidNotConnect(DidNotConnectMessage m)
        {
            // Failures are reported to MasterViewModel, the target ConnectSiteMessage was sent to,
            // not to this.
            if (m.Target == this.MasterViewModel)
            {
                this._isConnecting = false;
                if (this._connectingSite != null)
                {
                    this._connectingSite.IsConnecting = false;
                }
            }
        }

        /// <summary>
        /// Registers to interplay.
        /// </summary>
        private void RegisterEvents()
        {
            MessageAggregator.Default.Subscribe<GroupRemovedMessage>(this, this.OnGroupRemovedFromRepository);
            MessageAggregator.Default.Subscribe<GroupAddedMessage>(this, this.OnGroupAddedToRepository);
            MessageAggregator.Default.Subscribe<GroupEditedMessage>(this, this.OnGroupEdited);
            MessageAggregator.Default.Subscribe<ConnectSiteMessage>(this, this.OnConnectSite);
            MessageAggregator.Default.Subscribe<EditSiteMessage>(this, this.OnEditSite);
            MessageAggregator.Default.Subscribe<EditCanceledMessage>(this, this.OnEditorCancelEdit);
            MessageAggregator.Default.Subscribe<EditFinishedMessage>(this, this.OnEditorFinishEdit);
            MessageAggregator.Default.Subscribe<StartBookmarkSyncMessage>(this, this.OnStartBookmarkSync);
            MessageAggregator.Default.Subscribe<MoveSiteMessage>(this, this.OnMoveSite);
            MessageAggregator.Default.Subscribe<DidNotConnectMessage>(this, this.OnDidNotConnect);
            MessageAggregator.Default.Subscribe<RefreshBookmarksMessage>(this, this.OnRefreshBookmarks);
        }

        /// <summary>
        /// Erstellt, ausgehend vom Model, die Gruppenviewmodels.
        /// </summary>
        private void CreateGroups()
        {
            // Prepare for groups.
            if (this.AllGroups != null)
            {
                this.AllGroups.Clear();
            }
            else
            {
                this.AllGroups = new ObservableCollection<GroupViewModel>();
            }

            // Fill list with groups.
            foreach (var group in LocalRepository.Instance.GetGroups())
            {
                this.AllGroups.Add(new GroupViewModel(group, this));
            }

            this.OnPropertyChanged("AllGroups");
        }

        /// <summary>
        /// Create a collection of all protocols
        /// </summary>
        private void CreateProtocols()
        {
            var collection = new ObservableCollection<ProtocolViewModel>();
            foreach (var protocol in ProtocolFactory.KnownProtocols)
            {
                // The local protocol gets no entry in the site manager.
                if (protocol.Identifier != Protocol.Local.Identifier)
                {
                    collection.Add(new ProtocolViewModel(protocol, this));
                }
            }

            this.Protocols = collection;
            this.OnPropertyChanged("Protocols");
        }

        /// <summary>
        /// Erstellt ausgehend von der übergebenen Gruppe ein Viewmodel und fügt es zur Liste aller Gruppen hinzu.
        /// </summary>
        /// <param name="group">Gruppe, die verwendet werden soll.</param>
        /// <param name="target">ViewModel der Gruppe</param>
        /// <returns>
        /// Die erzeugte Gruppe
        /// </returns>
        private GroupViewModel AddGroup(Group group, SiteManagerViewModel target = null)
        {
            GroupViewModel gvm = null;

            if (target == null)
            {
                gvm = new GroupViewModel(group);
            }
            else
            {
                gvm = new GroupViewModel(group, target);
            }

            this.AllGroups.Add(gvm);
            return gvm;
        }

        /// <summary>
        /// Goes to protocol.
        /// </summary>
        /// <param name="protocolNumber">The protocol number.</param>
        public void GoToProtocol(string protocolNumber)
        {
            // protocolNumber is 1-based, for example "3" selects index 2. int.Parse throws on text
            // that is not a number. Numbers outside 1 to Protocols.Count are ignored.
            var index = int.Parse(protocolNumber) - 1;
            if (index >= 0 && index < this.Protocols.Count)
            {
                this.SelectedProtocolIndex = index;
            }
        }
        #endregion
    }
}
