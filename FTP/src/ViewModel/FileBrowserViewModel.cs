/*
 * Backs one pane of a tab, working through either the connection's local connector or its site
 * connector. Connector calls run on thread-pool tasks through Run, which reports errors, lists the
 * folder again and restores the cursor; changes to bound collections and properties are sent back
 * to the UI thread. Each listing goes through Show, which rebuilds the full element list, and then
 * ShowElements, which filters, sorts and fills Elements. The local pane also watches its folder
 * and refreshes when entries change. The pane reaches the tab and view through MessageAggregator
 * messages and the RenameStarted and CreationStarted events, and lends its commands to the tab's
 * shared set while active.
 */
namespace FTP.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Controls;
    using Data;
    using Data.Connectors.Events;
    using General;
    using Managers;
    using Messages;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using Properties;
    using Resources.Local;
    using Shared;
    using SybeTra.Mvvm.Commands;
    using SybeTra.Mvvm.Messenger;

    /// <summary>
    /// One pane of a tab: the local drives (left) or the site (right). It connects, lists and
    /// navigates the folders, edits files and folders through its connector, and queues transfers
    /// to the other pane.
    /// </summary>
    public class FileBrowserViewModel : ViewModelBase
    {
        readonly Site _site;
        readonly bool _isLeft;
        readonly CommandViewModel _commandViewModel;
        readonly Connector _connector;
        readonly Connection _connection;
        BreadCrumbViewModel _breadCrumb;
        ElementViewModel _currentElement;
        /// <summary>
        /// Every child of the shown folder, unfiltered; Elements is rebuilt from it on each search,
        /// sort or listing.
        /// </summary>
        List<ElementViewModel> _allElements = new List<ElementViewModel>();
        bool _isActive;
        string _searchText;
        /// <summary>
        /// The name of an ElementViewModel property, looked up by reflection when sorting.
        /// </summary>
        string _sortProperty = "Name";
        ListSortDirection _sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// Only the left pane creates one, and it is replaced each time a folder is shown.
        /// </summary>
        FileSystemWatcher _watcher;

        public FileBrowserViewModel(Site site, bool isLeft, CommandViewModel commandViewModel, ContentViewModel master)
        {
            _site = site;
            _isLeft = isLeft;
            _commandViewModel = commandViewModel;
            MasterViewModel = master;
            _connection = master.Connection;
            // The left pane always works on the local connector and the right one on the site
            // connector; both come from the tab's connection.
            _connector = isLeft ? _connection.LocalConnector : _connection.SiteConnector;
            Elements = new ObservableCollection<ElementViewModel>();
            SelectedItems = new List<ElementViewModel>();
            ViewType = ViewType.Details;

            // Each command's second delegate decides when it is available. Most need a connection
            // or a given selection count, and the open-with and explorer commands exist only for
            // the left pane.
            DisconnectCommand = new RelayCommand(() => MessageAggregator.Default.Publish(new DisconnectSiteMessage(this, MasterViewModel)), () => true);
            RefreshCommand = new RelayCommand(Refresh, () => IsConnected);
            BackCommand = new RelayCommand(GoToParent, () => IsConnected && _currentElement != null && !_currentElement.IsRoot);
            OpenCommand = new RelayCommand<ElementViewModel>(Open, e => IsConnected);
            // Opening from the selection needs exactly one element, a folder for this command and
            // a file for the next.
            OpenFolderCommand = new RelayCommand(() => Open(SelectedItems.FirstOrDefault()), () => SelectedItems.Count == 1 && SelectedItems[0].IsFolder);
            OpenFileCommand = new RelayCommand(() => Open(SelectedItems.FirstOrDefault()), () => SelectedItems.Count == 1 && !SelectedItems[0].IsFolder);
            OpenFileWithCommand = new RelayCommand(() => ShellExtensions.OpenWith(SelectedItems[0].Element.FullPath), () => _isLeft && SelectedItems.Count == 1 && !SelectedItems[0].IsFolder);
            // With one element selected, explorer shows that element; otherwise it opens the
            // working directory.
            OpenInExplorerCommand = new RelayCommand(() => ShellExtensions.ExplorePath(SelectedItems.Count == 1 ? SelectedItems[0].Element.FullPath : Connector.GetWorkingDirectory().FullPath, SelectedItems.Count == 1), () => _isLeft && IsConnected);
            RenameCommand = new RelayCommand(StartRenaming, () => SelectedItems.Count == 1);
            ValidateRenameCommand = new RelayCommand(ValidateRenaming, () => HasRenamingItem);
            CancelRenameCommand = new RelayCommand(CancelRenaming, () => HasRenamingItem);
            DeleteCommand = new RelayCommand(() => Delete(false), () => SelectedItems.Count > 0);
            ForceDeleteCommand = new RelayCommand(() => Delete(true), () => SelectedItems.Count > 0);
            NewFolderCommand = new RelayCommand(NewFolder, () => IsConnected);
            // Cut and copy only record the connector and the elements; the work happens when Paste
            // runs in whichever pane receives them.
            CutCommand = new RelayCommand(() => _connection.CopyPasteManager.PrepareCut(Connector, SelectedElements()), () => SelectedItems.Count > 0);
            CopyCommand = new RelayCommand(() => _connection.CopyPasteManager.PrepareCopy(Connector, SelectedElements()), () => SelectedItems.Count > 0);
            PasteCommand = new RelayCommand(Paste, () => IsConnected);
            TransferCommand = new RelayCommand(() => Transfer(SelectedItems), () => SelectedItems.Count > 0);
            PropertiesCommand = new RelayCommand(ShowProperties, () => SelectedItems.Count == 1);
        }

        public event EventHandler RenameStarted;

        public event EventHandler CreationStarted;

        public Connector Connector
        {
            get { return _connector; }
        }

        public bool IsLeft
        {
            get { return _isLeft; }
        }

        public bool IsConnected { get; private set; }

        public BreadCrumbViewModel BreadCrumb
        {
            get { return _breadCrumb; }
        }

        /// <summary>
        /// The folder shown.
        /// </summary>
        public ElementViewModel CurrentElement
        {
            get { return _currentElement; }
        }

        /// <summary>
        /// The folder's content as shown: hidden elements only when the preferences ask for them,
        /// filtered by the search, folders first, then sorted.
        /// </summary>
        public ObservableCollection<ElementViewModel> Elements { get; private set; }

        public List<ElementViewModel> SelectedItems { get; set; }

        /// <summary>
        /// A disconnected pane never counts as empty, so an empty state is reported only once a
        /// folder has been listed.
        /// </summary>
        public bool IsEmpty
        {
            get { return IsConnected && Elements.Count == 0; }
        }

        public bool HasRenamingItem
        {
            get { return Elements.Any(e => e.IsRenaming); }
        }

        public ViewType ViewType { get; set; }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Setting the same value does nothing, so the active message is published only
                // when the pane becomes active, not when it stays active or turns inactive.
                if (value == _isActive)
                {
                    return;
                }
                _isActive = value;
                OnPropertyChanged("IsActive");
                if (_isActive)
                {
                    MessageAggregator.Default.Publish(new FileBrowserActiveMessage(this));
                }
            }
        }

        /// <summary>
        /// Shows only the elements whose name holds the text; empty shows all.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Every assignment filters again at once; null or empty shows everything.
                _searchText = value;
                OnPropertyChanged("SearchText");
                ShowElements();
            }
        }

        public ICommand DisconnectCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand BackCommand { get; private set; }
        public ICommand OpenCommand { get; private set; }
        public ICommand OpenFolderCommand { get; private set; }
        public ICommand OpenFileCommand { get; private set; }
        public ICommand OpenFileWithCommand { get; private set; }
        public ICommand OpenInExplorerCommand { get; private set; }
        public ICommand RenameCommand { get; private set; }
        public ICommand ValidateRenameCommand { get; private set; }
        public ICommand CancelRenameCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand ForceDeleteCommand { get; private set; }
        public ICommand NewFolderCommand { get; private set; }
        public ICommand CutCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand PasteCommand { get; private set; }
        public ICommand TransferCommand { get; private set; }
        public ICommand PropertiesCommand { get; private set; }

        /// <summary>
        /// Connects the pane's connector to the site and shows its start folder. The right pane
        /// tells the tab whether it connected; the tab then connects the left one.
        /// </summary>
        public void Connect()
        {
            // Configure runs on the calling thread before the task starts, so the connector has
            // its settings and certificate handlers before it connects.
            SetCursor(Cursors.AppStarting);
            Configure();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _connector.Connect(_site);
                    Tools.PerformOnMainThread(() =>
                    {
                        // The breadcrumb is created only after the connector has connected, and on
                        // the UI thread.
                        _breadCrumb = new BreadCrumbViewModel(_connector, this);
                        OnPropertyChanged("BreadCrumb");
                    });
                    Show(_connector.GetWorkingDirectory());
                    Tools.PerformOnMainThread(() =>
                    {
                        // IsConnected turns true only after the start folder has been shown, so
                        // commands that need a connection stay disabled until then. On failure it
                        // stays false.
                        IsConnected = true;
                        OnPropertyChanged("IsConnected");
                        SetCursor(Cursors.Arrow);
                        if (!_isLeft)
                        {
                            // Only the right pane reports success, passing itself as the payload.
                            MessageAggregator.Default.Publish(new GenericMessage<FileBrowserViewModel>(this, MasterViewModel, this));
                        }
                    });
                }
                catch (Exception e)
                {
                    Tools.PerformOnMainThread(() =>
                    {
                        // The cursor is restored before the error dialog, and then the tab is told
                        // that the connection failed.
                        SetCursor(Cursors.Arrow);
                        new ErrorService().UserFriendlyException(e);
                        MessageAggregator.Default.Publish(new DidNotConnectMessage(this, MasterViewModel));
                    });
                }
            });
        }

        /// <summary>
        /// Hands the tab's shared commands (toolbar and keys) to this pane when it is the active one.
        /// </summary>
        public void RegisterForCommands()
        {
            // An inactive pane leaves the shared commands as they are, so the active pane's
            // commands stay bound.
            if (!IsActive)
            {
                return;
            }
            _commandViewModel.RenameFileCommand = RenameCommand;
            _commandViewModel.DeleteFileCommand = DeleteCommand;
            _commandViewModel.ForceDeleteCommand = ForceDeleteCommand;
            _commandViewModel.PasteFileCommand = PasteCommand;
            _commandViewModel.CutFileCommand = CutCommand;
            _commandViewModel.BackCommand = BackCommand;
            _commandViewModel.RefreshCommand = RefreshCommand;
            _commandViewModel.OpenFolderCommand = OpenFolderCommand;
            _commandViewModel.NewFolderCommand = NewFolderCommand;
            _commandViewModel.OpenFileCommand = OpenFileCommand;
            _commandViewModel.OpenFileWithCommand = OpenFileWithCommand;
        }

        /// <summary>
        /// Goes to a folder chosen in the breadcrumb or opened in the list.
        /// </summary>
        public void SetDirectory(FSDirectory folder)
        {
            SetCursor(Cursors.AppStarting);
            // The search is cleared first, so the new folder is not shown through the old filter.
            CancelSearch();
            Task.Factory.StartNew(() => Run(() =>
            {
                // This runs on the thread pool; Run shows any error and restores the cursor.
                _connector.SetWorkingDirectory(folder, true, true);
                Show(_connector.GetWorkingDirectory());
            }));
        }

        public void Sort(string property, ListSortDirection direction)
        {
            _sortProperty = property;
            _sortDirection = direction;
            ShowElements();
        }

        public void SetCursor(Cursor cursor)
        {
            MessageAggregator.Default.Publish(new ChangeCursorMessage(this, MasterViewModel, cursor));
        }

        public void CancelRenaming()
        {
            foreach (var element in Elements.Where(e => e.IsRenaming))
            {
                element.IsRenaming = false;
            }
        }

        public void CancelSearch()
        {
            if (!string.IsNullOrEmpty(_searchText))
            {
                // Assigning through the property shows the elements again; when no search is
                // active, nothing is shown again.
                SearchText = null;
            }
        }

        /// <summary>
        /// Stops watching the local folder while transfers write into it.
        /// </summary>
        public void SafelyDisableWatcher()
        {
            if (_watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
            }
        }

        public void SafelyEnableWatcher()
        {
            // Enabling a watcher on a folder that has been removed throws, so the folder's
            // existence is checked first.
            if (_watcher != null && Directory.Exists(_watcher.Path))
            {
                _watcher.EnableRaisingEvents = true;
            }
        }

        protected override void OnDispose()
        {
            if (_watcher != null)
            {
                _watcher.Dispose();
            }
            if (_breadCrumb != null)
            {
                _breadCrumb.Dispose();
            }
            // Disconnecting may wait on the network, so it runs in the background. Any failure is
            // ignored because the pane is closing.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    _connector.Disconnect();
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// The connector takes the preferences: proxy, keep-alive, permanent deletion, cloud upload
        /// headers and the host key already accepted for the site.
        /// </summary>
        void Configure()
        {
            // A new configuration replaces the old one on each connect. The fingerprint is the one
            // saved for the site's URL, if any.
            _connector.Configuration = new ConnectorConfiguration
            {
                ProxyType = Settings.Default.ProxyServerType,
                ProxyHost = Settings.Default.ProxyServer,
                ProxyPort = Settings.Default.ProxyPort,
                ProxyUsername = Settings.Default.ProxyUsername,
                ProxyPassword = Settings.Default.ProxyPassword,
                HostFingerPrint = new HostKeyManager().GetHostFingerprint(_site.Url)
            };
            _connector.KeepAlive = Settings.Default.SendKeepAlive;
            _connector.DeletePermanently = Settings.Default.DeletePermanently;
            _connector.UploadHeaders = new Preferences.TransfersViewModel().CloudHeaders;
            // Only SSH connectors raise host-key checks and only FTP connectors raise certificate
            // checks, so each handler is attached to the matching type.
            if (_connector is SshConnector)
            {
                ((SshConnector)_connector).HostKeyReceived += Connector_HostKeyReceived;
            }
            if (_connector is FtpConnector)
            {
                ((FtpConnector)_connector).SslCertificateReceived += Connector_SslCertificateReceived;
            }
        }

        /// <summary>
        /// Asks whether an unknown SSH host key is trusted: once, or from now on.
        /// </summary>
        void Connector_HostKeyReceived(object sender, HostKeyReceivedEventArgs e)
        {
            // The dialog runs on the UI thread. Its text lists the algorithm, size and
            // fingerprint, then what each of the three buttons means.
            Tools.PerformOnMainThread(() => new DialogService().ShowTaskDialog(
                Strings.hostKeyVerification_info,
                Strings.hostKeyVerification_title,
                string.Format("{0}: {1}\n{2}: {3} {4}\n{5}: {6}\n\n{7}\n{8}\n{9}", Strings.hostKeyVerification_algorithm, e.Algorithm, Strings.hostKeyVerification_size, e.Size, Strings.hostKeyVerification_bits,
                    Strings.hostKeyVerification_fingerprint, e.FingerPrint, Strings.hostKeyVerification_acceptAndSave, Strings.hostKeyVerification_acceptOnce, Strings.hostKeyVerification_deny),
                TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No | TaskDialogStandardButtons.Cancel,
                TaskDialogStandardIcon.Warning,
                result =>
                {
                    // Yes (accept and save) and No (accept once) both trust the key, and Cancel
                    // denies it. Only Yes stores the fingerprint, where Configure finds it on the
                    // next connection to this URL.
                    e.CanTrust = result == TaskDialogResult.Yes || result == TaskDialogResult.No;
                    if (result == TaskDialogResult.Yes)
                    {
                        new HostKeyManager().SetHostFingerprint(_site.Url, e.FingerPrint, e.Algorithm, e.Size);
                    }
                }));
            // Set once the dialog call has returned, telling the connector the decision was made
            // here.
            e.Handled = true;
        }

        /// <summary>
        /// Asks whether a certificate that Windows does not trust is accepted for this connection.
        /// </summary>
        void Connector_SslCertificateReceived(object sender, SslCertificateReceivedEventArgs e)
        {
            // Yes accepts the certificate for this connection and No denies it; nothing is stored
            // here.
            Tools.PerformOnMainThread(() => new DialogService().ShowTaskDialog(
                Strings.sslCertificateVerification_info,
                Strings.sslCertificateVerification_title,
                string.Format("{0}\n{1}\n\n{2}\n{3}", e.Certificate.Subject, e.Certificate.GetCertHashString(), Strings.sslCertificateVerification_acceptOnce, Strings.sslCertificateVerification_deny),
                TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
                TaskDialogStandardIcon.Warning,
                result => e.CanTrust = result == TaskDialogResult.Yes));
            e.Handled = true;
        }

        /// <summary>
        /// Runs a connector job off the UI thread; a failure is shown, and the folder listed again.
        /// </summary>
        void Run(Action job)
        {
            try
            {
                // The job runs on the calling thread. Callers wrap Run in a task for connector
                // work, except Paste.
                job();
            }
            catch (Exception e)
            {
                Tools.PerformOnMainThread(() => new ErrorService().UserFriendlyException(e));
                try
                {
                    // Listing the working directory again brings the view back in line with
                    // whatever the failed job changed. If that listing fails too, the failure is
                    // ignored.
                    Show(_connector.GetWorkingDirectory());
                }
                catch (Exception)
                {
                }
            }
            // Reached after success and after failure, so the busy cursor is always cleared.
            Tools.PerformOnMainThread(() => SetCursor(Cursors.Arrow));
        }

        void Refresh()
        {
            SetCursor(Cursors.AppStarting);
            Task.Factory.StartNew(() => Run(() =>
            {
                // The connector lists the working directory before it is shown again.
                _connector.List();
                Show(_connector.GetWorkingDirectory());
            }));
        }

        /// <summary>
        /// Shows a folder the connector has listed, and watches it when it is a local folder.
        /// </summary>
        void Show(FSDirectory folder)
        {
            // The breadcrumb is updated on the calling thread. The element view models are built
            // on the UI thread because Elements is bound to the view.
            if (_breadCrumb != null)
            {
                _breadCrumb.SetDirectory(folder);
            }
            Tools.PerformOnMainThread(() =>
            {
                _currentElement = new ElementViewModel(folder, this);
                // The children are copied to a list first, and each gets a new view model, so the
                // previous selection and rename state are not carried over.
                _allElements = folder.Childs.ToList().Select(e => new ElementViewModel(e, this)).ToList();
                OnPropertyChanged("CurrentElement");
                ShowElements();
                // Every listing, a refresh included, replaces the left pane's watcher with one on
                // this folder.
                Watch(folder);
            });
        }

        void ShowElements()
        {
            // Hidden elements are dropped unless the preference shows them. The search matches
            // anywhere in the name, ignoring case.
            IEnumerable<ElementViewModel> shown = _allElements.Where(e => Settings.Default.ViewHiddenFiles || !e.IsHidden);
            if (!string.IsNullOrEmpty(_searchText))
            {
                shown = shown.Where(e => e.Name.IndexOf(_searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
            }
            // An unknown property name falls back to Name.
            var property = typeof(ElementViewModel).GetProperty(_sortProperty) ?? typeof(ElementViewModel).GetProperty("Name");
            // Folders always come first, whatever the direction. Sorting by "Size" descending, for
            // example, lists folders from largest to smallest, then files from largest to
            // smallest.
            var folders = shown.OrderByDescending(e => e.IsFolder);
            shown = _sortDirection == ListSortDirection.Ascending ? folders.ThenBy(e => property.GetValue(e, null)) : folders.ThenByDescending(e => property.GetValue(e, null));
            Elements.Clear();
            foreach (var element in shown)
            {
                Elements.Add(element);
            }
            // Every re-show clears the selection, so commands that need a selection become
            // unavailable until the user selects again.
            SelectedItems.Clear();
            OnPropertyChanged("IsEmpty");
        }

        void Watch(FSDirectory folder)
        {
            if (!_isLeft)
            {
                return;
            }
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
            if (Directory.Exists(folder.FullPath))
            {
                _watcher = new FileSystemWatcher(folder.FullPath);
                // Created, deleted and renamed entries trigger Refresh on the UI thread. Content
                // changes raise Changed, which is not handled, so they do not.
                FileSystemEventHandler changed = (s, e) => Tools.PerformOnMainThread(Refresh);
                _watcher.Created += changed;
                _watcher.Deleted += changed;
                _watcher.Renamed += (s, e) => Tools.PerformOnMainThread(Refresh);
                SafelyEnableWatcher();
            }
        }

        void GoToParent()
        {
            SetCursor(Cursors.AppStarting);
            // The working directory is read before the task starts. When RetrieveParent returns
            // null, the pane stays where it is and only the cursor is reset.
            var current = _connector.GetWorkingDirectory();
            Task.Factory.StartNew(() => Run(() =>
            {
                var parent = _connector.RetrieveParent(current, false);
                if (parent != null)
                {
                    _connector.SetWorkingDirectory(parent, true, true);
                    Show(_connector.GetWorkingDirectory());
                }
            }));
        }

        /// <summary>
        /// A folder is entered; a local file is opened with its program, a remote one transferred
        /// when the preferences say so.
        /// </summary>
        void Open(ElementViewModel element)
        {
            if (element == null)
            {
                return;
            }
            // A folder is entered in either pane, and a local file is opened by the shell. A
            // remote file is transferred only when the preference is on; otherwise opening it does
            // nothing.
            if (element.Element is FSDirectory)
            {
                SetDirectory((FSDirectory)element.Element);
            }
            else if (_isLeft)
            {
                ShellExtensions.OpenFile(element.Element.FullPath);
            }
            else if (Settings.Default.TransferOnDoubleClick)
            {
                Transfer(new List<ElementViewModel> { element });
            }
        }

        /// <summary>
        /// Queues the elements for a transfer into the folder shown in the other pane.
        /// </summary>
        void Transfer(IEnumerable<ElementViewModel> elements)
        {
            // The other pane's connector is the destination, and its working directory at this
            // moment is the target folder. An empty selection queues nothing.
            Connector destination = _connection.GetOppositeSiteConnector(_connector);
            var transfers = elements.Select(e => new NewTransferData(_connector, e.Element, destination, destination.GetWorkingDirectory())).ToList();
            if (transfers.Count > 0)
            {
                _connection.FileTransmissionManager.AddTransfers(transfers);
            }
        }

        List<FSElement> SelectedElements()
        {
            return SelectedItems.Select(e => e.Element).ToList();
        }

        void Paste()
        {
            // The paste runs synchronously on the calling thread through Run, then Refresh lists
            // the folder again in the background.
            var folder = _connector.GetWorkingDirectory();
            Run(() => _connection.CopyPasteManager.DoPaste(_connector, folder, _connection.FileTransmissionManager));
            Refresh();
        }

        void StartRenaming()
        {
            // Any other edit is cancelled first, so at most one element is renamed at a time. The
            // event lets the view move focus to the editor.
            CancelRenaming();
            SelectedItems[0].IsRenaming = true;
            var handler = RenameStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gives the element being renamed its new name, unless another element of the folder has it.
        /// </summary>
        void ValidateRenaming()
        {
            // The command is available only while an element is being renamed, so First finds one.
            // Editing ends before the name is checked, so an empty or unchanged name just closes
            // the editor.
            var element = Elements.First(e => e.IsRenaming);
            element.IsRenaming = false;
            string newName = element.Rename;
            if (string.IsNullOrEmpty(newName) || newName == element.Name)
            {
                return;
            }
            // Names are compared exactly, case included, against the elements in Elements. A clash
            // shows an error and nothing is renamed.
            if (Elements.Any(e => e != element && e.Name == newName))
            {
                new DialogService().ShowErrorMessage(string.Format(Strings.messageBox_fileAlreadyExistsInstruction, newName), null);
                return;
            }
            SetCursor(Cursors.AppStarting);
            Task.Factory.StartNew(() => Run(() =>
            {
                // Files and folders use separate rename calls on the connector. The folder is
                // listed again afterwards so the new name appears.
                if (element.Element is FSFile)
                {
                    _connector.RenameFile((FSFile)element.Element, newName);
                }
                else
                {
                    _connector.RenameDir((FSDirectory)element.Element, newName);
                }
                _connector.List();
                Show(_connector.GetWorkingDirectory());
            }));
        }

        /// <summary>
        /// Deletes the selection once the user confirms; forced, it skips the recycle bin.
        /// </summary>
        void Delete(bool permanently)
        {
            var elements = SelectedElements();
            // The message names the element when there is one, or gives the count when several are
            // selected.
            string instruction = elements.Count == 1 ? string.Format(Strings.messageBox_deleteSingleInstruction, elements[0].Name) : string.Format(Strings.messageBox_deleteMultipleInstruction, elements.Count);
            string title = elements.Count == 1 ? Strings.messageBox_deleteSingleTitle : Strings.messageBox_deleteMultipleTitle;
            new DialogService().ShowTaskDialog(instruction, title, null, TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No, TaskDialogStandardIcon.Warning, result =>
            {
                // Work starts only when the user answers Yes in the dialog's callback.
                if (result != TaskDialogResult.Yes)
                {
                    return;
                }
                SetCursor(Cursors.AppStarting);
                Task.Factory.StartNew(() => Run(() =>
                {
                    // A forced deletion sets the connector's flag only for these deletions; the
                    // flag is set back to the preference after the loop.
                    _connector.DeletePermanently = permanently || Settings.Default.DeletePermanently;
                    foreach (var element in elements)
                    {
                        _connector.DeleteElt(element);
                    }
                    _connector.DeletePermanently = Settings.Default.DeletePermanently;
                    _connector.List();
                    Show(_connector.GetWorkingDirectory());
                }));
            });
        }

        /// <summary>
        /// Creates a folder with a free name (a bucket or container at the top of a cloud account)
        /// and starts renaming it.
        /// </summary>
        void NewFolder()
        {
            var current = _connector.GetWorkingDirectory();
            string baseName = Strings.fileBrowser_newFolder;
            // At the root of an S3 or Azure connector, a new folder is a bucket or a container, so
            // it gets that base name.
            if (current.Equals(_connector.RootPwd) && _connector is S3Connector)
            {
                baseName = Strings.fileBrowser_newBucket;
            }
            else if (current.Equals(_connector.RootPwd) && _connector is AzureConnector)
            {
                baseName = Strings.fileBrowser_newContainer;
            }
            string name = baseName;
            // The first name not already in Elements is taken. With "New folder" and "New folder
            // (2)" present, the loop tries "New folder (2)" and settles on "New folder (3)". The
            // lambda reads name afresh on each test.
            for (int i = 2; Elements.Any(e => e.Name == name); i++)
            {
                name = string.Format("{0} ({1})", baseName, i);
            }
            // With a separator of "/", a trailing separator is trimmed before joining, so "/home/"
            // and "/home" both give "/home/New folder", and the root "/" gives "/New folder".
            var folder = new FSFolder(name, current.FullPath.TrimEnd(_connector.PathSeparator[0]) + _connector.PathSeparator + name);
            SetCursor(Cursors.AppStarting);
            Task.Factory.StartNew(() => Run(() =>
            {
                _connector.CreateDir(folder);
                _connector.List();
                Show(_connector.GetWorkingDirectory());
                Tools.PerformOnMainThread(() =>
                {
                    // The new folder is found by name in the fresh listing, selected and put into
                    // rename mode. CreationStarted is raised even if the folder was not found.
                    var created = Elements.FirstOrDefault(e => e.Name == name);
                    if (created != null)
                    {
                        SelectedItems = new List<ElementViewModel> { created };
                        created.IsSelected = true;
                        created.IsRenaming = true;
                    }
                    var handler = CreationStarted;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                });
            }));
        }

        void ShowProperties()
        {
            // The properties window is modal, owned by the main window, and shows the single
            // selected element.
            var window = new PropertiesWindow { Owner = Application.Current.MainWindow };
            window.DataContext = new PropertiesViewModel(SelectedItems[0], this, _connector, window);
            window.ShowDialog();
        }
    }
}
