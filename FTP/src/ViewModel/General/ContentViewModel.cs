/*
 * Runs one tab of the window. The tab starts as a site manager, connects to a site and shows a
 * pair of file browsers, then clears them again on disconnect. Connect(Site) builds the
 * connection, transcript, log viewer and both browsers, then starts only the right browser. The
 * result comes back as a message to DidConnect or OnDidNotConnect, which finish or undo the setup.
 * Status-bar changes go out as MessageAggregator messages aimed at this instance, and the ids of
 * the added lines are kept so the lines can later be edited or removed. One
 * FileTransmissionManager, owned by the tab, is shared with the status bar and every connection.
 * Its events drive throttled browser refreshes, watcher toggling and a completion notification.
 */
namespace FTP.ViewModel.General {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using Data;
    using Managers;
    using Messages;
    using SybeTra.Mvvm.Commands;
    using SybeTra.Mvvm.Messenger;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Properties;
    using Shared;
    using SiteManager;
    using Resources.Local;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using StatHat;

    public class ContentViewModel : ViewModelBase {
        /// <summary>
        /// Shared command hub for the window. This tab writes its DisconnectCommand,
        /// ToggleTransfersCommand and GoToProtocolCommand into it.
        /// </summary>
        readonly CommandViewModel _commandViewModel;
        bool _isClosable;
        bool _isConnected;
        /// <summary>
        /// Created once in the constructor and reused by every later Connection. Its event handlers
        /// are attached only there.
        /// </summary>
        FileTransmissionManager _transmissionManager;
        Connection _connection;
        int _index;
        SiteManagerViewModel _siteManagerViewModel;
        FileBrowserViewModel _leftFileBrowser;
        FileBrowserViewModel _rightFileBrowser;
        StatusBarViewModel _statusBarViewModel;
        TranscriptManager _transcriptManager;

        /// <summary>
        /// Id of the "connecting" status line added by Connect. DidConnect edits that line and
        /// later removes it, and OnDidNotConnect removes it.
        /// </summary>
        Guid _currentConnectingMessageId;
        /// <summary>
        /// Id of the "disconnected" status line. The delayed removal in OnSiteDisconnect reads this
        /// field when it runs.
        /// </summary>
        Guid _currentDisconnectingMessageId;

        /// <summary>
        /// Default tab title, also restored on disconnect.
        /// </summary>
        string _name = "Steed";

        RelayCommand _toggleTransfersCommand;
        RelayCommand<string> _goToProtocolCommand;

        /// <summary>
        /// Shared by both browser checks in TransmissionManager_TransferFinished, so a refresh of
        /// either side holds off the other for 4000 ms. It starts at construction time, so no
        /// refresh happens in the first 4 seconds.
        /// </summary>
        DateTime _lastRefreshTime = DateTime.Now;

        public ContentViewModel(CommandViewModel commandViewModel) {
            _commandViewModel = commandViewModel;

            // Every subscription is tab-wide, so handlers that act on one tab check the message
            // target or sender first.
            MessageAggregator.Default.Subscribe<ConnectSiteMessage>(this, OnSiteConnect);
            // A FileBrowserViewModel message aimed at this tab is taken as the sign that the right
            // browser has connected.
            MessageAggregator.Default.Subscribe<GenericMessage<FileBrowserViewModel>>(this, DidConnect);
            MessageAggregator.Default.Subscribe<ChangeCursorMessage>(this, OnChangeCursor);
            MessageAggregator.Default.Subscribe<DidNotConnectMessage>(this, OnDidNotConnect);
            MessageAggregator.Default.Subscribe<PreferenceChangedMessage>(this, OnPreferenceChanged);

            TabIcon = "elt_tab_siteManager.png";
            IsConnected = false;

            IsAppClosing = false;
            IsClosing = false;

            // Must exist before StatusBar, because the status bar is built around the same
            // manager.
            _transmissionManager = new FileTransmissionManager();
            StatusBar = new StatusBarViewModel(_transmissionManager);

            _transmissionManager.TransferComplete += TransmissionManager_TransferFinished;
            _transmissionManager.TransfersComplete += TransmissionManager_TransfersComplete;
            _transmissionManager.DaemonStopped += TransmissionManager_DaemonStopped;
            _transmissionManager.TransfersAdded += TransmissionManager_TransfersAdded;
        }

        public Connection Connection {
            get {
                return _connection;
            }
        }

        public bool IsAppClosing { get; set; }

        public bool IsClosing { get; set; }

        public Cursor Cursor { get; set; }

        public int Index {
            get {
                return _index;
            }

            set {
                _index = value;
                OnPropertyChanged("Index");
            }
        }

        public StatusBarViewModel StatusBar {
            get {
                return _statusBarViewModel;
            }
            set {
                if (Equals(value, _statusBarViewModel)) {
                    return;
                }

                _statusBarViewModel = value;
                OnPropertyChanged("StatusBar");
            }
        }

        /// <summary>
        /// Reads through StatusBar, which the constructor always sets.
        /// </summary>
        public DownloadManagerViewModel DownloadManager {
            get {
                return _statusBarViewModel.DownloadManager;
            }
        }

        public FileBrowserViewModel LeftFileBrowser {
            get {
                return _leftFileBrowser;
            }
            set {
                if (Equals(value, _leftFileBrowser)) {
                    return;
                }

                _leftFileBrowser = value;
                OnPropertyChanged("LeftFileBrowser");
            }
        }

        public FileBrowserViewModel RightFileBrowser {
            get {
                return _rightFileBrowser;
            }
            set {
                if (Equals(value, _rightFileBrowser)) {
                    return;
                }

                _rightFileBrowser = value;
                OnPropertyChanged("RightFileBrowser");
            }
        }

        /// <summary>
        /// Created lazily on first read and given this tab. OnDispose disposes it only if it was
        /// created.
        /// </summary>
        public SiteManagerViewModel SiteManager {
            get {
                if (_siteManagerViewModel == null) {
                    _siteManagerViewModel = new SiteManagerViewModel(this);
                }

                return _siteManagerViewModel;
            }
        }

        /// <summary>
        /// Also copied into the status bar, and used as the CanExecute condition of
        /// ToggleTransfersCommand.
        /// </summary>
        public bool IsConnected {
            get {
                return _isConnected;
            }
            set {
                if (value == _isConnected) {
                    return;
                }

                _isConnected = value;

                if (StatusBar != null) {
                    StatusBar.IsConnected = _isConnected;
                }

                OnPropertyChanged("IsConnected");
            }
        }

        public bool IsClosable {
            get {
                return _isClosable;
            }
            set {
                if (value == _isClosable) {
                    return;
                }

                _isClosable = value;
                OnPropertyChanged("IsClosable");
            }
        }

        /// <summary>
        /// Set to the site name, or login@url, by DidConnect, and reset to the default by
        /// OnSiteDisconnect.
        /// </summary>
        public string Name {
            get {
                return _name;
            }
            set {
                if (value == _name) {
                    return;
                }

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Raises no change notification of its own, so each place that sets it calls
        /// OnPropertyChanged("TabIcon") afterwards.
        /// </summary>
        public string TabIcon { get; set; }

        /// <summary>
        /// Replaced on every Connect(Site), which raises the change notification itself because the
        /// setter does not.
        /// </summary>
        public LogViewerViewModel LogViewer { get; private set; }

        public CommandViewModel CommandViewModel {
            get {
                return _commandViewModel;
            }
        }

        /// <summary>
        /// Splits on ':' and compares segment 1 with group identifiers and segment 2 with site
        /// identifiers, using ToString(). Segment 0 is ignored. For "x:G:S", every site S in group
        /// G is connected. The string needs at least three segments, or the index access throws.
        /// </summary>
        public void Connect(string connect) {
            var split = connect.Split(new char[] { ':' });

            foreach (Group g in LocalRepository.Instance.GetGroups()) {
                if (g.Identifier.ToString() == split[1]) {
                    foreach (Site s in g.Sites) {
                        if (s.Identifier.ToString() == split[2]) {
                            Connect(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops every message subscription of this instance, then disposes the site manager only
        /// if it was ever created.
        /// </summary>
        protected override void OnDispose() {
            MessageAggregator.Default.Unsubscribe(this);

            if (_siteManagerViewModel != null) {
                _siteManagerViewModel.Dispose();
            }
        }

        /// <summary>
        /// Cursor has no change notification, so the new value is only read on the view's next
        /// lookup.
        /// </summary>
        void OnChangeCursor(ChangeCursorMessage m) {
            if (m.Target == this) {
                Cursor = m.Cursor;
            }
        }

        /// <summary>
        /// Sets up a connection: a busy cursor and status, a "connecting" line, a new transcript
        /// and log viewer, then fresh browsers. Only the right browser is connected here. Success
        /// continues in DidConnect and failure in OnDidNotConnect.
        /// </summary>
        void Connect(Site site) {
            // Don't listen for disconnect before being effectively connected
            MessageAggregator.Default.Unsubscribe<DisconnectSiteMessage>(this);

            // Change cursor Message
            ChangeCursorMessage m1 = new ChangeCursorMessage(this,
                                                             this,
                                                             Cursors.AppStarting);
            MessageAggregator.Default.Publish(m1);

            // Change Status Message
            ChangeStatusMessage m2 = new ChangeStatusMessage(this,
                                                             StatusBar,
                                                             Messages.Status.Working);

            MessageAggregator.Default.Publish(m2);

            // Add Text Message
            String s;

            // A null or empty site name switches to the format that shows only the URL.
            if (String.IsNullOrEmpty(site.Name)) {
                s = String.Format(Strings.statusMessage_connectingNoName,
                                                         site.Url);

            } else {
                s = String.Format(Strings.statusMessage_connecting,
                                                                    site.Name,
                                                                    site.Url);
            }

            StatusTextMessage m3 = new StatusTextMessage(this,
                                                         StatusBar,
                                                         TextMessagePriority.High,
                                                         s,
                                                         TextMessageActionType.Add);

            MessageAggregator.Default.Publish(m3);

            // Kept so the later success or failure handler can edit or remove this exact line.
            _currentConnectingMessageId = m3.Id;

            // The transcript of any earlier connection is stopped before the new connection
            // replaces it.
            if (_transcriptManager != null) {
                _transcriptManager.Stop();
            }

            // A fresh connection for each connect, sharing the tab-wide transmission manager.
            _connection = new Connection(null, site, _transmissionManager, new CopyPasteManager());
            _transcriptManager = new TranscriptManager(_connection);
            _transcriptManager.Start();
            // The earlier log viewer is disposed before a new one is bound to the new connection
            // and transcript.
            if (LogViewer != null) {
                LogViewer.Dispose();
            }
            LogViewer = new LogViewerViewModel(_connection, _transcriptManager);
            OnPropertyChanged("LogViewer");

            // The two browsers differ only in the boolean argument. The left one is connected
            // later, in DidConnect, once the right one has succeeded.
            LeftFileBrowser = new FileBrowserViewModel(site, true, _commandViewModel, this) {};
            RightFileBrowser = new FileBrowserViewModel(site, false, _commandViewModel, this) {};

            RightFileBrowser.Connect();
        }

        void OnSiteConnect(ConnectSiteMessage m) {
            if (m.Target == this) {
                Connect(m.ConnectSite);
            }
        }

        /// <summary>
        /// Completes a connect started by Connect(Site), but only when the message targets this
        /// tab.
        /// </summary>
        void DidConnect(GenericMessage<FileBrowserViewModel> gm) {
            if (gm.Target == this) {
                // The counter post runs on its own thread, so the handler does not wait on the
                // network call.
                new Thread(() => Post.EzCounter("YOUR_STATHAT_KEY", "Steed - site connected", 1)).Start();

                // The window's disconnect command comes from the right browser, which matches the
                // sender check in OnSiteDisconnect.
                _commandViewModel.DisconnectCommand = RightFileBrowser.DisconnectCommand;

                // Subscribed only now, matching the unsubscribe at the start of Connect(Site), so
                // disconnect requests count only once connected.
                MessageAggregator.Default.Subscribe<DisconnectSiteMessage>(this, OnSiteDisconnect);

                SiteManager.DidConnect();
                LeftFileBrowser.Connect();

                // Raised again so bindings re-read both browsers after connecting.
                OnPropertyChanged("LeftFileBrowser");
                OnPropertyChanged("RightFileBrowser");

                IsConnected = true;
                // Uses ?? rather than IsNullOrEmpty, so an empty name stays empty here, while the
                // status text falls back to the URL. Example: with Name null, Login "user" and Url
                // "host", the title becomes "user@host".
                Name = RightFileBrowser.Connector.Site.Name ?? String.Format("{0}@{1}", RightFileBrowser.Connector.Site.Login, RightFileBrowser.Connector.Site.Url);
                TabIcon = "elt_tab_fileBrowser.png";
                OnPropertyChanged("TabIcon");

                // Change cursor Message
                ChangeCursorMessage m1 = new ChangeCursorMessage(this,
                                                                 this,
                                                                 Cursors.Arrow);
                MessageAggregator.Default.Publish(m1);

                // Change Status Message
                ChangeStatusMessage m2 = new ChangeStatusMessage(this,
                                                                 StatusBar,
                                                                 Messages.Status.Connected);

                MessageAggregator.Default.Publish(m2);

                // Edit Text Message
                string s;

                if (String.IsNullOrEmpty(RightFileBrowser.Connector.Site.Name)) {
                    s = String.Format(Strings.statusMessage_connectedToNoName,
                                                             RightFileBrowser.Connector.Site.Url);

                } else {
                    s = String.Format(Strings.statusMessage_connectedTo,
                                                                        RightFileBrowser.Connector.Site.Name,
                                                                        RightFileBrowser.Connector.Site.Url);
                }

                // Edits the existing "connecting" line in place, instead of adding a second line.
                MessageAggregator.Default.Publish(StatusTextMessage.EditMessage(this,
                                                                                StatusBar,
                                                                                _currentConnectingMessageId,
                                                                                s));

                // The "connected" line stays visible for about 1 second and is then removed on the
                // UI thread. Its id is captured now, so a newer connect line is left in place.
                Guid connectedMessageId = _currentConnectingMessageId;
                Task.Factory.StartNew(() => {
                                                Thread.Sleep(TimeSpan.FromSeconds(1));

                                                Tools.PerformOnMainThread(() => {

                                                                              MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this,
                                                                                                                                                StatusBar,
                                                                                                                                                connectedMessageId));

                                                                          });
                                            });
            }
        }

        /// <summary>
        /// Undoes the busy state of Connect(Site): removes the "connecting" line, restores the
        /// arrow cursor and sets NotConnected. The browsers built by Connect stay assigned, and
        /// IsConnected stays false.
        /// </summary>
        void OnDidNotConnect(DidNotConnectMessage dncm) {
            if (dncm.Target != this) {
                return;
            }

            MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this,
                                                                              StatusBar,
                                                                              _currentConnectingMessageId));

            // Change cursor Message
            ChangeCursorMessage m1 = new ChangeCursorMessage(this,
                                                             this,
                                                             Cursors.Arrow);
            MessageAggregator.Default.Publish(m1);

            // Change Status Message
            ChangeStatusMessage m2 = new ChangeStatusMessage(this,
                                                             StatusBar,
                                                             Messages.Status.NotConnected);

            MessageAggregator.Default.Publish(m2);
        }

        /// <summary>
        /// Both browsers are null before the first connect and after a disconnect, hence the
        /// checks.
        /// </summary>
        public void RegisterFileBrowser() {
            if (LeftFileBrowser != null) {
                LeftFileBrowser.RegisterForCommands();
            }

            if (RightFileBrowser != null) {
                RightFileBrowser.RegisterForCommands();
            }
        }

        /// <summary>
        /// Pushes this tab's commands into the shared command hub. It must run each time this tab
        /// becomes the active one, or the hub keeps another tab's commands.
        /// </summary>
        public void Activate() {
            _commandViewModel.ToggleTransfersCommand = ToggleTransfersCommand;
            _commandViewModel.GoToProtocolCommand = GoToProtocolCommand;
        }

        public RelayCommand ToggleTransfersCommand {
            get {
                if (_toggleTransfersCommand == null) {
                    // Flips the download-detail toggle on the status bar. It is enabled only while
                    // connected.
                    _toggleTransfersCommand = new RelayCommand(() => {
                                                                   _statusBarViewModel.IsDownloadDetailChecked = !_statusBarViewModel.IsDownloadDetailChecked;
                                                               }, () => IsConnected);
                }
                return _toggleTransfersCommand;
            }
        }

        public RelayCommand<string> GoToProtocolCommand {
            get {
                if (this._goToProtocolCommand == null) {
                    // Always executable. It passes the string parameter to SiteManager, which
                    // creates the site manager if needed.
                    this._goToProtocolCommand = new RelayCommand<string>((e) => SiteManager.GoToProtocol(e), (e) => true);

                }
                return _goToProtocolCommand;
            }
        }

        /// <summary>
        /// Acts only when the sender is this tab's right browser, so requests from other tabs are
        /// ignored. While the app or the tab is closing, no prompt is shown and the disconnect goes
        /// ahead.
        /// </summary>
        void OnSiteDisconnect(DisconnectSiteMessage m) {
            if (m.Sender as FileBrowserViewModel == _rightFileBrowser) {

                // If there are still transfers in progress ask the user if he really wants to disconnect

                bool disconnect = true;

                // The choice is read right after ShowTaskDialog returns, so it takes effect only
                // if the callback has run by then.
                if (!IsAppClosing && !IsClosing &&  _transmissionManager.IsTransferring()) {
                    disconnect = false;

                    DialogService d = new DialogService();

                    d.ShowTaskDialog(string.Format(@Strings.messageBox_disconnectWithTransfersInstruction, Name),
                                     @"Steed",
                                     @Strings.messageBox_disconnectWithTransfersText,
                                     TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
                                     TaskDialogStandardIcon.Warning,
                                     res => {
                                         if (res == TaskDialogResult.Yes) {
                                             disconnect = true;
                                         } else {
                                             disconnect = false;
                                         }
                                     });
                }

                if (disconnect) {
                    // Stop transfer daemon
                    _transmissionManager.CancelAllAndStop();

                    // Change Status Message
                    ChangeStatusMessage m2 = new ChangeStatusMessage(this,
                                                                     StatusBar,
                                                                     Messages.Status.Working);

                    MessageAggregator.Default.Publish(m2);

                    // Add Text Message
                    string s;

                    if (String.IsNullOrEmpty(RightFileBrowser.Connector.Site.Name)) {
                        s = String.Format(Strings.statusMessage_disconnectedFromNoName,
                                                                 RightFileBrowser.Connector.Site.Url);

                    } else {
                        s = String.Format(Strings.statusMessage_disconnectedFrom,
                                                                            RightFileBrowser.Connector.Site.Name,
                                                                            RightFileBrowser.Connector.Site.Url);
                    }

                    StatusTextMessage m3 = new StatusTextMessage(this,
                                                                 StatusBar,
                                                                 TextMessagePriority.High,
                                                                 s,
                                                                 TextMessageActionType.Add);

                    // Stored before publishing. The delayed removal reads the field a second
                    // later, so it removes whatever id is stored at that moment.
                    _currentDisconnectingMessageId = m3.Id;

                    MessageAggregator.Default.Publish(m3);

                    // Change Status Message
                    m2 = new ChangeStatusMessage(this,
                                                             StatusBar,
                                                             Messages.Status.Idle);

                    // Working and Idle are published back to back, so the status ends at Idle.
                    MessageAggregator.Default.Publish(m2);

                     Task.Factory.StartNew(() => {
                                                      Thread.Sleep(TimeSpan.FromSeconds(1));

                                                      Tools.PerformOnMainThread(() => {

                                                                                        MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this,
                                                                                                                                                          StatusBar,
                                                                                                                                                          _currentDisconnectingMessageId));

                                                                                   });
                                                  });


                    // Restores the site-manager look of the tab.
                    IsConnected = false;
                    Name = "Steed";
                    TabIcon = "elt_tab_siteManager.png";
                    OnPropertyChanged("TabIcon");

                    // Disposed, then set to null. The null checks in the transfer handlers and in
                    // RegisterFileBrowser depend on this.
                    LeftFileBrowser.Dispose();
                    RightFileBrowser.Dispose();

                    LeftFileBrowser = null;
                    RightFileBrowser = null;

                    // Only the transcript is stopped here. _connection and LogViewer keep their
                    // objects until the next Connect(Site).
                    _transcriptManager.Stop();
                }
            }
        }

        void OnPreferenceChanged(PreferenceChangedMessage m) {
        }

        /// <summary>
        /// Shows a notification only when a toaster is available, notifications are enabled and at
        /// least one transfer is listed. The count includes repeats but the names are distinct.
        /// Example: two transfers of "a.txt" give the plural title with 2, while "a.txt" is listed
        /// once.
        /// </summary>
        void TransmissionManager_TransfersComplete(object sender, TransmissionEventArgs e) {
            if (Notification.IsToasterAvailable) {
                if (Settings.Default.ShowNotifications && DownloadManager.FileTransfers.Count > 0) {
                    List<string> transferedFiles = DownloadManager.FileTransfers.Select(x => x.Name).Distinct().ToList();

                    string title = string.Empty;

                    int countFiles = DownloadManager.FileTransfers.Count;
                    if (countFiles == 1) {
                        title = Strings.notifications_transferCompleted;
                    } else {
                        title = string.Format(Strings.notifications_transfersCompleted, countFiles);
                    }

                    var content = string.Format(Strings.notifications_informations,
                                                String.Join(", ", transferedFiles),
                                                Name);

                    Notification.Show(new NotificationContent(null, title, content));
                }
            }
        }

        /// <summary>
        /// Refreshes a browser when the finished file's parent folder equals the folder that
        /// browser shows. Refreshes are limited to one per 4000 ms across both sides.
        /// </summary>
        void TransmissionManager_TransferFinished(object sender, TransmissionEventArgs e) {
            if (e != null && e.Transfer != null) {
                // Refresh after putting files in currentRightPath
                if (RightFileBrowser != null &&
                    e.Transfer.DestinationConnection == RightFileBrowser.Connector &&
                    e.Transfer.DestinationPath != null &&
                    e.Transfer.DestinationPath.Parent != null &&
                    RightFileBrowser.CurrentElement != null &&
                    RightFileBrowser.CurrentElement.Element != null &&
                    e.Transfer.DestinationPath.Parent.FullPath == RightFileBrowser.CurrentElement.Element.FullPath) {

                    // Example: with the last refresh 3 s ago, this one is skipped. The
                    // end-of-batch refresh in TransmissionManager_DaemonStopped still covers the
                    // right side.
                    if (DateTime.Now.Subtract(_lastRefreshTime).TotalMilliseconds > 4000) {
                        _lastRefreshTime = DateTime.Now;

                        // Refresh the remote browser

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate {
                                                                                                                   // Checked again, because a disconnect can clear the
                                                                                                                   // browser before the idle-priority callback runs.
                                                                                                                   if (RightFileBrowser != null) {
                                                                                                                       RightFileBrowser.RefreshCommand.Execute(null);
                                                                                                                   }
                                                                                                               });
                    }
                }

                // Refresh after putting files in currentLeftPath
                if (LeftFileBrowser != null &&
                    e.Transfer.DestinationConnection == LeftFileBrowser.Connector &&
                    e.Transfer.DestinationPath != null &&
                    e.Transfer.DestinationPath.Parent != null &&
                    LeftFileBrowser.CurrentElement != null &&
                    LeftFileBrowser.CurrentElement.Element != null &&
                    e.Transfer.DestinationPath.Parent.FullPath == LeftFileBrowser.CurrentElement.Element.FullPath) {

                    if (DateTime.Now.Subtract(_lastRefreshTime).TotalMilliseconds > 4000) {
                        _lastRefreshTime = DateTime.Now;

                        // Refresh the local browser
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate {
                                                                                                                   if (LeftFileBrowser != null) {
                                                                                                                       LeftFileBrowser.RefreshCommand.Execute(null);
                                                                                                                   }
                                                                                                               });
                    }
                }
            }
        }

        /// <summary>
        /// Only the first transmission's destination is checked, to decide whether the left
        /// browser's watcher is paused.
        /// </summary>
        void TransmissionManager_TransfersAdded(object sender, TransmissionManagerEventArgs e) {
            // Disable watcher while uploading a local file
            if (LeftFileBrowser != null && e != null &&
                e.Transmissions.Count > 0 && e.Transmissions[0] != null &&
                e.Transmissions[0].DestinationConnection == LeftFileBrowser.Connector) {
                LeftFileBrowser.SafelyDisableWatcher();
            }
        }

        /// <summary>
        /// Refreshes the right browser at idle priority on the UI thread and ignores any exception
        /// from the refresh. The left watcher is re-enabled directly, on the thread that raised the
        /// event, pairing with SafelyDisableWatcher in TransmissionManager_TransfersAdded.
        /// </summary>
        void TransmissionManager_DaemonStopped(object sender, TransmissionManagerEventArgs e) {
            if (Application.Current != null && Application.Current.Dispatcher != null) {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate {
                                                                                                           // Refresh everything at the end of the transfer

                                                                                                           try {
                                                                                                               // Remote part
                                                                                                               if (RightFileBrowser != null) {
                                                                                                                   RightFileBrowser.RefreshCommand.Execute(null);
                                                                                                               }
                                                                                                           } catch (Exception) {
                                                                                                           }
                                                                                                   });
            }

            // Local part
            if (LeftFileBrowser != null) {
                LeftFileBrowser.SafelyEnableWatcher();
            }
        }


    }
}
