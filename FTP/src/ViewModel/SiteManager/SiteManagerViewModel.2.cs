/*
 * Backs the site manager screen. It loads the bookmark repository, builds group and protocol view
 * models from it, and keeps them in step with repository messages published through
 * MessageAggregator. Connecting runs in order: MouseDoubleClick or a ConnectSiteMessage leads to
 * DoConnect, which asks for any missing password or key passphrase and publishes the connect
 * request; DidConnect then turns the stored _toConnect site into a history entry. Online bookmark
 * backup runs through Synchronize, whose Synchronizer handlers detach themselves once a run ends,
 * then rebuild the groups and report progress in one status-bar message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using SybeTra.Mvvm;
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

namespace FTP.ViewModel.SiteManager
{
  public class SiteManagerViewModel : ViewModelBase
  {
    /// <summary>
    /// The repository site passed to DoConnect when its connect request was published. DidConnect
    /// reads it to create the history entry.
    /// </summary>
    private Managers.Site _toConnect;
    /// <summary>
    /// The list or tile item showing the connecting state. Its IsConnecting flag is cleared by
    /// DidConnect, by a cancelled dialog in DoConnect and by OnDidNotConnect.
    /// </summary>
    private SiteViewModel _connectingSite;
    private EditSiteViewModel _editSite;
    private RelayCommand _addGroupCommand;
    private RelayCommand< SiteViewModel > _connectCommand;
    private int _selectedIndex;
    private int _selectedProtocolIndex;
    private bool _isEditing;
    /// <summary>
    /// Set by MouseDoubleClick so further double-clicks are ignored until a connection succeeds,
    /// fails or is cancelled.
    /// </summary>
    private bool _isConnecting;
    private bool _isListViewMode;
    private bool _isTileViewMode;
    /// <summary>
    /// Id of the status-bar text added when a sync starts. UpdateStatusMessage edits and later
    /// removes the message with this id.
    /// </summary>
    private Guid _currentBookmarkSyncronizationMessageId;

    public SiteManagerViewModel( ViewModelBase masterViewModel )
    {
      MasterViewModel = masterViewModel;

      // Load reports whether the bookmarks file could be read. The instance is then pointed at the
      // same folder and file, which the Save calls here and elsewhere use.
      var wasLoaded = LocalRepository.Load( Tools.SteedApplicationDataFolder, Tools.BookmarksFile );

      LocalRepository.Instance.RepositoryPath = Tools.SteedApplicationDataFolder;
      LocalRepository.Instance.RepositoryName = Tools.BookmarksFile;

      // With nothing loaded, the default groups are created and written out at once, so the file
      // exists from now on.
      if( !wasLoaded )
      {
        LocalRepository.Instance.CreateDefaultGroups();
        LocalRepository.Instance.Save();
      }

      SiteJumpList.LoadFavoritesSitesToJumpList();
      // IsInSync is taken from the backup setting before Synchronize runs.
      Synchronizer.Instance.IsInSync = Properties.Settings.Default.BackupBookmarksOnline;
      Synchronize();

      // Groups must exist before SelectedIndex is set below, because the default-group lookup
      // searches AllGroups.
      CreateGroups();
      CreateProtocols();

      _editSite = new EditSiteViewModel( this );
      RegisterEvents();
      // A stored default group that no longer exists makes FirstOrDefault return null, and
      // IndexOf(null) returns -1, so nothing is selected.
      if( Properties.Settings.Default.DefaultBookmarkGroup.Equals( Guid.Empty ) )
      {
        SelectedIndex = 0;
      }
      else
      {
        SelectedIndex = AllGroups.IndexOf( AllGroups.FirstOrDefault( g=> g.Identifier.Equals( Properties.Settings.Default.DefaultBookmarkGroup ) ) );
      }

      // The backing fields are set directly so that construction neither saves the setting again
      // nor raises change events.
      if( Properties.Settings.Default.SiteManagerListVisible  )
      {
        _isListViewMode = true;
      }
      else
      {
        _isTileViewMode = true;
      }
    }

    public ObservableCollection< GroupViewModel > AllGroups { get; private set; }

    public ObservableCollection< ProtocolViewModel > Protocols { get; private set; }

    /// <summary>
    /// Only assigning true has any effect. Assigning false is ignored, so the modes switch only
    /// when the other property is set to true. This keeps exactly one of them true, and the choice
    /// is saved to settings.
    /// </summary>
    public bool IsListViewMode
    {
      get { return _isListViewMode; }
      set
      {
        if( value != _isListViewMode && value == true )
        {
          _isListViewMode = value;
          _isTileViewMode = !value;
          Properties.Settings.Default.SiteManagerListVisible = true;
          Properties.Settings.Default.Save();
          OnPropertyChanged( "IsListViewMode" );
          OnPropertyChanged( "IsTileViewMode" );
        }
      }
    }

    /// <summary>
    /// Mirrors IsListViewMode: setting true clears list mode and saves false to
    /// SiteManagerListVisible.
    /// </summary>
    public bool IsTileViewMode
    {
      get { return _isTileViewMode; }
      set
      {
        if( value != _isTileViewMode && value == true )
        {
          _isTileViewMode = value;
          _isListViewMode = !value;
          Properties.Settings.Default.SiteManagerListVisible = false;
          Properties.Settings.Default.Save();
          OnPropertyChanged( "IsTileViewMode" );
          OnPropertyChanged( "IsListViewMode" );
        }
      }
    }

    public int SelectedProtocolIndex
    {
      get { return _selectedProtocolIndex; }
      set
      {
        if( value == _selectedProtocolIndex )
        {
          return;
        }

        _selectedProtocolIndex = value;
        OnPropertyChanged( "SelectedProtocolIndex" );
      }
    }

    public EditSiteViewModel EditSite
    {
      get { return _editSite; }
      set
      {
        if( value == _editSite )
        {
          return;
        }

        _editSite = value;
        OnPropertyChanged( "EditSite" );
      }
    }

    public bool IsEditing
    {
      get { return _isEditing; }
      set
      {
        if( value == _isEditing )
        {
          return;
        }

        _isEditing = value;
        OnPropertyChanged( "IsEditing" );
      }
    }

    /// <summary>
    /// Unlike the other setters, this always raises PropertyChanged, even when the value is
    /// unchanged.
    /// </summary>
    public int SelectedIndex
    {
      get { return _selectedIndex; }
      set
      {
        _selectedIndex = value;

        OnPropertyChanged( "SelectedIndex" );
      }
    }

    public RelayCommand AddGroupCommand
    {
      get
      {
        if( _addGroupCommand == null )
        {
          _addGroupCommand = new RelayCommand( () => AddGroup(), () => true );
        }

        return _addGroupCommand;
      }
    }

    /// <summary>
    /// Created on first use. It runs the same path as a double-click on a site and can always
    /// execute.
    /// </summary>
    public RelayCommand< SiteViewModel > ConnectCommand
    {
      get
      {
        if( _connectCommand == null )
        {
          _connectCommand = new RelayCommand< SiteViewModel >( e => MouseDoubleClick( e ), e => true );
        }
        return _connectCommand;
      }
    }

    /// <summary>
    /// Detaching the handlers first stops repeated calls from subscribing twice. They are attached
    /// again only when a service is found. When online backup is off, the method only detaches
    /// them. When it is on, MasterViewModel must be a ContentViewModel, because its StatusBar is
    /// dereferenced without a null check.
    /// </summary>
    public void Synchronize()
    {
      Synchronizer.Instance.Synchronized -= Synchronizer_Synchronized;
      Synchronizer.Instance.SynchronizationFailed -= Synchronizer_SyncFailed;
      if (Properties.Settings.Default.BackupBookmarksOnline)
      {
        var contentVM = this.MasterViewModel as ContentViewModel;
        StatusTextMessage lm = new StatusTextMessage(this, contentVM.StatusBar, TextMessagePriority.Normal, Strings.statusMessage_startBookmarksSynchronization, TextMessageActionType.Add);
        _currentBookmarkSyncronizationMessageId = lm.Id;
        MessageAggregator.Default.Publish(lm);
        ChangeStatusMessage cm = new ChangeStatusMessage(this, contentVM.StatusBar, Status.Working);
        MessageAggregator.Default.Publish(cm);
        // If no service matches the stored identifier, every backup setting is cleared and saved,
        // which turns online backup off. The failure text stays for 3 seconds.
        var bookmarkSyncService = ServiceFactory.ForIdentifier(Properties.Settings.Default.BackupServiceIdentifier);
        if (bookmarkSyncService != null)
        {
          bookmarkSyncService.Connect( Properties.Settings.Default.BackupBookmarksUserToken, Properties.Settings.Default.BackupBookmarksUserSecret);
          Synchronizer.Instance.Sync(bookmarkSyncService);
          Synchronizer.Instance.Synchronized += Synchronizer_Synchronized;
          Synchronizer.Instance.SynchronizationFailed += Synchronizer_SyncFailed;
        }
        else
        {
          Properties.Settings.Default.BackupBookmarksOnline = false;
          Properties.Settings.Default.BackupBookmarksUserToken = string.Empty;
          Properties.Settings.Default.BackupBookmarksUserSecret = string.Empty;
          Properties.Settings.Default.BackupServiceIdentifier = string.Empty;
          Properties.Settings.Default.Save();
          UpdateStatusMessage(Status.NotConnected, Strings.statusMessage_bookmarksSynchronizationFailed, true, 3);
        }
      }
    }

    /// <summary>
    /// Clears the connecting flags, then records _toConnect as a history site unless it already is
    /// one. A site whose Identifier is Guid.Empty goes through ShallowCopy first. When
    /// AddHistorySite returns false, nothing is saved and no SiteAddedMessage is published.
    /// </summary>
    public void DidConnect()
    {
      if( _toConnect != null )
      {
        _isConnecting = false;
        if( _connectingSite != null )
        {
          _connectingSite.IsConnecting = false;
        }

        if( _toConnect is HistorySite )
        {
          return;
        }

        var siteToAdd = _toConnect;

        if( _toConnect.Identifier.Equals( Guid.Empty ) )
        {
          siteToAdd = _toConnect.ShallowCopy();
        }

        var hs = new HistorySite( siteToAdd );
        if( LocalRepository.Instance.AddHistorySite( hs ) == false )
        {
          return;
        }

        LocalRepository.Instance.Save();

        var message = new SiteAddedMessage( this, hs );
        MessageAggregator.Default.Publish( message );
      }
    }

    /// <summary>
    /// The password and passphrase gathered here go into cpSite, the object that is published. The
    /// original site is only read and then stored in _toConnect.
    /// </summary>
    private void DoConnect( Managers.Site site )
    {
      Managers.Site cpSite = site.ShallowCopy();

      bool doIt = true;

      // When KeepPassword is false, a modal prompt owned by the main window asks for the password.
      // A false DialogResult cancels the connection and clears both connecting flags.
      if( !site.KeepPassword )
      {
        var askPassword = new AskPassword();
        var aPvm = new AskPasswordViewModel( site, askPassword );
        askPassword.DataContext = aPvm;

        askPassword.Owner = Application.Current.MainWindow;
        askPassword.ShowDialog();

        if( askPassword.DialogResult == false )
        {
          doIt = false;
          _isConnecting = false;
          if( _connectingSite != null )
          {
            _connectingSite.IsConnecting = false;
          }
        }
        else
        {
          cpSite.Password = aPvm.Password;
        }
      }

      // For SFTP with a key file, the key is opened first. Only a ConnectorException whose message
      // is exactly "Empty passphrase", and only when KeepPassphrase is false, leads to a prompt.
      // Any other ConnectorException is caught and the connection still goes ahead.
      if( doIt && site.Protocol.Equals( Protocol.Sftp.Identifier ) && !string.IsNullOrEmpty( site.KeyPath ) )
      {
        try
        {
          SshConnector.TryOpenKey( site.KeyPath );
        }
        catch( ConnectorException ex )
        {
          if( ex.Message.Equals( "Empty passphrase" ) && site.KeepPassphrase == false )
          {
            var askPass = new AskPassphraseViewModel( site.KeyPath, false );
            var askWindow = new AskPassphraseDialog();

            askPass.AssociatedWindow = askWindow;
            askWindow.DataContext = askPass;

            askWindow.Owner = Application.Current.MainWindow;
            askWindow.ShowDialog();
            // Clears the window reference from the view model once the dialog has closed.
            askPass.AssociatedWindow = null;

            if( askWindow.DialogResult == false )
            {
              doIt = false;
              _isConnecting = false;
              if( _connectingSite != null )
              {
                _connectingSite.IsConnecting = false;
              }
            }
            else
            {
              cpSite.Passphrase = askPass.Passphrase;
            }
          }
        }
      }

      // _toConnect is replaced only when a request is actually published, so a cancelled attempt
      // leaves the previous value.
      if( doIt )
      {
        _toConnect = site;
        var message = new ConnectSiteMessage( this, MasterViewModel, cpSite );
        MessageAggregator.Default.Publish( message );
      }
    }

    /// <summary>
    /// Handles connect requests addressed to this view model. The global passive-mode setting
    /// overrides the site's own value before DoConnect. This path does not set _isConnecting or
    /// _connectingSite.
    /// </summary>
    private void OnConnectSite( ConnectSiteMessage m )
    {
      if( m.Target == this )
      {
        m.ConnectSite.UsePassiveMode = Properties.Settings.Default.UsePassiveMode;
        DoConnect( m.ConnectSite );
      }
    }

    /// <summary>
    /// Ignored while another connection is pending. Otherwise the item is marked as connecting
    /// before any dialog can cancel it.
    /// </summary>
    public void MouseDoubleClick( SiteViewModel svm )
    {
      if( _isConnecting == false )
      {
        svm.IsConnecting = true;
        _connectingSite = svm;
        _isConnecting = true;
        DoConnect( svm.Site );
      }
    }

    /// <summary>
    /// The new group view model is selected and put into edit mode, so its default localized name
    /// can be typed over straight away.
    /// </summary>
    public void AddGroup()
    {
      var group = new Group( Strings.siteManager_newDirectory );
      GroupViewModel vm = AddGroup( group, this );
      vm.IsSelected = true;
      vm.IsEditing = true;
    }

    /// <summary>
    /// Disposes each group and protocol view model and the editor. It then detaches the
    /// Synchronizer handlers and every aggregator subscription, so no message reaches a disposed
    /// instance.
    /// </summary>
    protected override void OnDispose()
    {
      foreach( var g in AllGroups )
      {
        g.Dispose();
      }

      AllGroups.Clear();

      foreach( var p in Protocols )
      {
        p.Dispose();
      }

      Protocols.Clear();

      EditSite.Dispose();
      Synchronizer.Instance.Synchronized -= Synchronizer_Synchronized;
      Synchronizer.Instance.SynchronizationFailed -= Synchronizer_SyncFailed;
      MessageAggregator.Default.Unsubscribe( this );
    }

    /// <summary>
    /// Sets the status, then replaces the text of the sync message. With finish set, a background
    /// task waits delay seconds, then on the main thread removes the message and returns the status
    /// to Idle. For example, delay 3 removes the text about three seconds later. The message id is
    /// read when the removal runs, not when it is scheduled.
    /// </summary>
    private void UpdateStatusMessage(Status status, string message, bool finish = false, double delay = 1)
    {
      var contentVM = this.MasterViewModel as ContentViewModel;
      ChangeStatusMessage csm = new ChangeStatusMessage(this, contentVM.StatusBar, status);
      MessageAggregator.Default.Publish(csm);
      MessageAggregator.Default.Publish(StatusTextMessage.EditMessage(this, contentVM.StatusBar, _currentBookmarkSyncronizationMessageId, message));
      if (finish)
      {
        Task.Factory.StartNew(() =>
        {
          System.Threading.Thread.Sleep(TimeSpan.FromSeconds(delay));
          Tools.PerformOnMainThread(() =>
          {
            MessageAggregator.Default.Publish(StatusTextMessage.RemoveMessage(this, contentVM.StatusBar, _currentBookmarkSyncronizationMessageId));
            csm = new ChangeStatusMessage(this, contentVM.StatusBar, Status.Idle);
            MessageAggregator.Default.Publish(csm);
          });
        });
      }
    }

    /// <summary>
    /// Both handlers detach both events, so one sync run reports only once. A failure shows the
    /// failed text for 3 seconds.
    /// </summary>
    void Synchronizer_SyncFailed(object sender, EventArgs e)
    {
      Synchronizer.Instance.Synchronized -= Synchronizer_Synchronized;
      Synchronizer.Instance.SynchronizationFailed -= Synchronizer_SyncFailed;
      UpdateStatusMessage(Status.NotConnected, Strings.statusMessage_bookmarksSynchronizationFailed, true, 3); 
    }

    /// <summary>
    /// After a successful sync the groups are rebuilt from the repository. The old index is
    /// restored only if it is still below the new count. For example, index 4 with 3 groups is not
    /// restored.
    /// </summary>
    void Synchronizer_Synchronized(object sender, EventArgs e)
    {
      Synchronizer.Instance.Synchronized -= Synchronizer_Synchronized;
      Synchronizer.Instance.SynchronizationFailed -= Synchronizer_SyncFailed;
      UpdateStatusMessage(Status.Working, Strings.statusMessage_endBookmarksSynchronization, true, 3);
      var selectedI = SelectedIndex;
      CreateGroups();
      if (selectedI < AllGroups.Count)
      {
        SelectedIndex = selectedI;
      }
    }

    /// <summary>
    /// Uses the same rebuild-and-restore pattern as a finished sync.
    /// </summary>
    private void OnRefreshBookmarks(RefreshBookmarksMessage m)
    {
      var selectedI = SelectedIndex;
      CreateGroups();
      if (selectedI < AllGroups.Count)
      {
        SelectedIndex = selectedI;
      }
    }

    /// <summary>
    /// The message decides IsInSync before a new sync run starts.
    /// </summary>
    private void OnStartBookmarkSync(StartBookmarkSyncMessage m)
    {
      Synchronizer.Instance.IsInSync = m.IsInSync;
      Synchronize();
    }

    private void OnEditorFinishEdit( EditFinishedMessage m )
    {
      if( m.Target == this )
      {
        IsEditing = false;
      }
    }

    private void OnEditorCancelEdit( EditCanceledMessage m )
    {
      if( m.Target == this )
      {
        IsEditing = false;
      }
    }

    /// <summary>
    /// A group added by this view model already has a view model, so matching entries are only
    /// selected. A group from any other sender gets a new view model built without a site manager
    /// target. The if condition already guarantees the inner Target test.
    /// </summary>
    private void OnGroupAddedToRepository( GroupAddedMessage m )
    {
      if (m.Target == this )
      {
        foreach( var vm in AllGroups )
        {
          if ((vm.Group == m.AddedGroup) && m.Target == this)
          {
            vm.IsSelected = true;
          }
        }
      }
      else
      {
        AddGroup(m.AddedGroup); 
      }

      OnPropertyChanged( "AllGroups" );
    }

    /// <summary>
    /// The loop keeps the last matching view model. With no match, index is -1, so a SelectedIndex
    /// of -1 is also reset to 0. For example, removing the selected group at index 2 first moves
    /// the selection to 0 and then removes the item.
    /// </summary>
    private void OnGroupRemovedFromRepository( GroupRemovedMessage m )
    {
      GroupViewModel vm = null;
      foreach( var svm in AllGroups )
      {
        if( svm.Group == m.RemovedGroup )
        {
          vm = svm;
        }
      }

      var index = AllGroups.IndexOf( vm );
      if( SelectedIndex == index )
      {
        SelectedIndex = 0;
      }

      if( vm != null )
      {
        AllGroups.Remove( vm );
      }

      OnPropertyChanged( "AllGroups" );
    }

    /// <summary>
    /// Opens the editor on the site from the message, but only for messages addressed here.
    /// </summary>
    private void OnEditSite( EditSiteMessage m )
    {
      if( m.Target == this )
      {
        IsEditing = true;
        _editSite.SourceSite = m.EditSite;
      }
    }

    /// <summary>
    /// Renames apply only to edits from other senders. Every view model holding the edited group
    /// gets its name.
    /// </summary>
    private void OnGroupEdited( GroupEditedMessage m )
    {
      if( m.Target != this )
      {
        foreach( var vm in AllGroups )
        {
          if( vm.Group == m.EditedGroup )
          {
            vm.Name = m.EditedGroup.Name;
          }
        }
      }
    }

    /// <summary>
    /// A history site is copied into a new Site and left where it is, so moving it works like a
    /// copy. A normal site is removed from the repository first. The SiteRemovedMessage carries the
    /// last group found containing it, or null if none does. Each move is saved and starts a sync
    /// when online backup is on.
    /// </summary>
    private void OnMoveSite( MoveSiteMessage m )
    {
      if( m.Target == this )
      {
        var siteToMove = m.Site.Site;
        if( m.Site.Site is HistorySite )
        {
          siteToMove = new Managers.Site( m.Site.Site );
        }

        Group sourceGroup = null;
        foreach( var svm in AllGroups )
        {
          if( svm.Group.Sites.Contains( m.Site.Site ) )
          {
            sourceGroup = svm.Group;
          }
        }

        if( ( m.Site.Site is HistorySite ) == false )
        {
          LocalRepository.Instance.RemoveSite( siteToMove );
          var siteremoved = new SiteRemovedMessage( this, sourceGroup, siteToMove );
          MessageAggregator.Default.Publish( siteremoved );
        }

        LocalRepository.Instance.AddSite( siteToMove, m.Group.Group );

        var siteadded = new SiteAddedMessage( this, siteToMove );
        MessageAggregator.Default.Publish( siteadded );

        LocalRepository.Instance.Save();
        Synchronizer.Instance.IsInSync = Properties.Settings.Default.BackupBookmarksOnline;
        Synchronize();
      }
    }

    /// <summary>
    /// A failed connection is matched against MasterViewModel rather than this, and clears the
    /// connecting state.
    /// </summary>
    private void OnDidNotConnect( DidNotConnectMessage m )
    {
      if( m.Target == MasterViewModel )
      {
        _isConnecting = false;

        if( _connectingSite != null )
        {
          _connectingSite.IsConnecting = false;
        }
      }
    }

    /// <summary>
    /// Every subscription is keyed on this, so the single Unsubscribe call in OnDispose removes
    /// them all.
    /// </summary>
    private void RegisterEvents()
    {
      MessageAggregator.Default.Subscribe< GroupRemovedMessage >( this, OnGroupRemovedFromRepository );
      MessageAggregator.Default.Subscribe< GroupAddedMessage >( this, OnGroupAddedToRepository );
      MessageAggregator.Default.Subscribe< GroupEditedMessage >( this, OnGroupEdited );
      MessageAggregator.Default.Subscribe< ConnectSiteMessage >( this, OnConnectSite );
      MessageAggregator.Default.Subscribe< EditSiteMessage >( this, OnEditSite );
      MessageAggregator.Default.Subscribe< EditCanceledMessage >( this, OnEditorCancelEdit );
      MessageAggregator.Default.Subscribe< EditFinishedMessage >( this, OnEditorFinishEdit );
      MessageAggregator.Default.Subscribe< StartBookmarkSyncMessage >(this, OnStartBookmarkSync);
      MessageAggregator.Default.Subscribe< MoveSiteMessage >( this, OnMoveSite );
      MessageAggregator.Default.Subscribe< DidNotConnectMessage >( this, OnDidNotConnect );
      MessageAggregator.Default.Subscribe<RefreshBookmarksMessage>(this, OnRefreshBookmarks);
    }

    /// <summary>
    /// The existing collection is cleared and refilled rather than replaced, so bindings keep the
    /// same instance. A new one is created only on the first call.
    /// </summary>
    private void CreateGroups()
    {
      if( AllGroups != null )
      {
        AllGroups.Clear();
      }
      else
      {
        AllGroups = new ObservableCollection< GroupViewModel >();
      }

      foreach( var group in LocalRepository.Instance.GetGroups() )
      {
        AllGroups.Add( new GroupViewModel( @group, this ) );
      }

      OnPropertyChanged( "AllGroups" );
    }

    /// <summary>
    /// Every known protocol except Local gets a view model. The list is built aside and then
    /// assigned in one step.
    /// </summary>
    private void CreateProtocols()
    {
      var tempProtocols = new ObservableCollection< ProtocolViewModel >();

      foreach( var protocol in ProtocolFactory.KnownProtocols )
      {
        if( protocol.Identifier != Protocol.Local.Identifier )
        {
          tempProtocols.Add( new ProtocolViewModel( protocol, this ) );
        }
      }

      Protocols = tempProtocols;
      OnPropertyChanged( "Protocols" );
    }

    /// <summary>
    /// With no target, the group view model is built with the single-argument constructor.
    /// </summary>
    private GroupViewModel AddGroup( Group group, SiteManagerViewModel target = null )
    {
      GroupViewModel vm = null;

      if( target == null )
      {
        vm = new GroupViewModel( group );
      }
      else
      {
        vm = new GroupViewModel( group, target );
      }

      AllGroups.Add( vm );

      return vm;
    }

    /// <summary>
    /// The number is 1-based: "1" selects index 0. Values outside the list are ignored. int.Parse
    /// throws a FormatException on text that is not a number.
    /// </summary>
    public void GoToProtocol(string protocolNumber)
    {
      int i = int.Parse(protocolNumber)-1;
      if (i >= 0 && i < Protocols.Count)
      {
        SelectedProtocolIndex = i;
      }
    }
  }
}
