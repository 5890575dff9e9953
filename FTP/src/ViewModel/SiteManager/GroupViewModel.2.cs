using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SybeTra.Mvvm;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.Data;
using FTP.Managers;
using FTP.Messages;
using FTP.Resources.Local;
using FTP.Shared;
using Microsoft.WindowsAPICodePack.Dialogs;
using SettingsP= FTP.Properties.Settings;

namespace FTP.ViewModel.SiteManager {
  public class GroupViewModel : ViewModelBase {
    #region fields

    private readonly Group _group;
    private RelayCommand<System.Windows.Input.KeyEventArgs> _validateEditCommand;
    private RelayCommand _deleteGroupCommand;
    private RelayCommand _validateAddCommand;
    private RelayCommand _editGroupCommand;
    private RelayCommand _newSiteCommand;
    private RelayCommand _cleanHistoryCommand;
    private bool _isSelected;
    private bool _isOver;
    private bool _isEditing;
    private bool _canDelete;
    #endregion

    public GroupViewModel(Group group, ViewModelBase masterViewModel) {

      this.MasterViewModel = masterViewModel;

      if(group == null) {
        throw new ArgumentNullException("group");
      }

      _group = group;

      if(_group == LocalRepository.Instance.FavoritesGroup || _group == LocalRepository.Instance.HistoryGroup) {
        CanDelete = false;
      }
      else {
        CanDelete = true;
      }

      this.ValidateEditCommand = new RelayCommand<System.Windows.Input.KeyEventArgs>((e) => {
        this.ValidateEdit(e);
      }, (e) => {
        return true;
      });

      this.DeleteGroupCommand = new RelayCommand(() => {
        this.DeleteGroup();
      }, () => {
        return true;
      });

      this.ValidateAddCommand = new RelayCommand(() => {
        this.ValidateAdd();
      }, () => {
        return true;
      });

      this.EditGroupCommand = new RelayCommand(() => {
        IsEditing = true;
      }, () => {
        return true;
      });

      this.NewSiteCommand = new RelayCommand(() => {
        var siteManagerMasterVm = (this.MasterViewModel as SiteManagerViewModel);
        var protocolVm = siteManagerMasterVm.Protocols.ElementAt(siteManagerMasterVm.SelectedProtocolIndex);

        siteManagerMasterVm.EditSite.SelectedProtocol = siteManagerMasterVm.Protocols.ElementAt(siteManagerMasterVm.SelectedProtocolIndex).Protocol;
        siteManagerMasterVm.EditSite.SelectedGroup = siteManagerMasterVm.AllGroups.ElementAt(siteManagerMasterVm.SelectedIndex);

        var newSite = new Site {
          Protocol = protocolVm.Protocol.Identifier,
          UsePassiveMode = true,
          KeepPassword = true,
          Port = protocolVm.Protocol.DefaultPort,
        };
        var edit    = new EditSiteMessage(new SiteViewModel(newSite, this.MasterViewModel), this.MasterViewModel, newSite);

        MessageAggregator.Default.Publish(edit);
      }, () => {
        return true;
      });

      MessageAggregator.Default.Subscribe<SiteAddedMessage>(this, this.SiteAddedToGroup);
      MessageAggregator.Default.Subscribe<SiteRemovedMessage>(this, this.SiteRemovedFromGroup);

      this.CreateSites();
    }

    public GroupViewModel(Group group) : this(group, null) {}

    #region properties

    public ObservableCollection<SiteViewModel> AllSites { get; private set; }

    public bool HasSites { get { return this.AllSites.Count > 0; } }

    public string EmptyGroupText { get { return string.Format(Strings.siteManager_emptyGroupText, this.Name); } }

    public string CreateFavoritesText { get { return Strings.siteManager_createFavorites; } }

    public Group Group { get { return _group; } }

    public string Name {
      get {
             if(_group == LocalRepository.Instance.FavoritesGroup) { return Strings.siteManager_favorites; }
        else if(_group == LocalRepository.Instance.HistoryGroup)   { return Strings.siteManager_history; }
        return _group.Name;
      }
      set {
        this._group.Name = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("Name");
#endif
        this.OnPropertyChanged("EmptyGroupText");
      }
    }

    public Guid Identifier {
      get {
        return _group.Identifier;
      }
      set {
        if(value == _group.Identifier) {
          return;
        }

        _group.Identifier = value;
#if WINSTORE
        this.OnPropertyChanged("");
#endif
        this.OnPropertyChanged("Identifier");
      }
    }

    public string Image { get { return _group.Image; } }

    public bool IsHistoryGroup { get { return _group == LocalRepository.Instance.HistoryGroup;  } }

    public bool IsSelected {
      get {
        return _isSelected;
      }
      set {
        if(value == _isSelected) {
          return;
        }

        _isSelected = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("IsSelected");
#endif
      }
    }

    public bool IsOver {
      get {
        return _isOver;
      }
      set {
        if(value == _isOver) {
          return;
        }

        _isOver = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("IsOver");
#endif
      }
    }

    public bool IsEditing {
      get {
        return _isEditing;
      }
      set {
        if(value == _isEditing) {
          return;
        }

        _isEditing = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("IsEditing");
#endif

      }
    }

    public bool CanDelete {
      get {
        return _canDelete;
      }
      set {
        if(value == _canDelete) {
          return;
        }

        _canDelete = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("CanDelete");
#endif
      }
    }

    private bool IsNewGroup {
      get {
        return !LocalRepository.Instance.ContainsGroup(_group);
      }
    }

    private bool CanSave {
      get {
        return !string.IsNullOrEmpty(_group.Name);
      }
    }
    #endregion

    #region commands

    public RelayCommand CleanHistoryCommand {
      get {
        if(_cleanHistoryCommand == null) {
          _cleanHistoryCommand = new RelayCommand(() => { this.ClearHistory(); }, () => { return this.CanClearHistory(); });
        }

        return _cleanHistoryCommand;
      }
    }

    public RelayCommand EditGroupCommand {
      get {
        return _editGroupCommand;
      }
      set {
        if(_editGroupCommand == value) {
          return;
        }

        _editGroupCommand = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("EditGroupCommand");
#endif
      }
    }

    public RelayCommand<System.Windows.Input.KeyEventArgs> ValidateEditCommand {
      get {
        return _validateEditCommand;
      }
      set {
        if(_validateEditCommand == value) {
          return;
        }

        _validateEditCommand = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("ValidateEditCommand");
#endif
      }
    }

    public RelayCommand DeleteGroupCommand {
      get {
        return _deleteGroupCommand;
      }
      set {
        if(_deleteGroupCommand == value) {
          return;
        }

        _deleteGroupCommand = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("DeleteGroupCommand");
#endif
      }
    }

    public RelayCommand ValidateAddCommand {
      get {
        return _validateAddCommand;
      }
      set {
        if(_validateAddCommand == value) {
          return;
        }

        _validateAddCommand = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("ValidateAddCommand");
#endif
      }
    }

    public RelayCommand NewSiteCommand {
      get {
        return _newSiteCommand;
      }
      set {
        if(_newSiteCommand == value) {
          return;
        }

        _newSiteCommand = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("NewSiteCommand");
#endif
      }
    }

    #endregion

    #region methods

    private void ClearHistory() {
      foreach(var site in this.AllSites) {
        LocalRepository.Instance.RemoveSite(site.Site);
        site.Dispose();
      }

      LocalRepository.Instance.Save();
      var message = new SiteRemovedMessage(this, this.Group, null);
      MessageAggregator.Default.Publish(message);
    }

    private bool CanClearHistory() {
      if(this.IsHistoryGroup && this.AllSites.Count > 0) {
        return true;
      }

      return false;
    }

    private void ValidateAdd() {
      if(this.IsEditing && this.CanSave) {
        this.IsEditing = false;
        this.Save();
      }
    }

    public void ValidateEdit(System.Windows.Input.KeyEventArgs e) {
      if(e.Key == System.Windows.Input.Key.Escape || e.Key == System.Windows.Input.Key.Enter) {
        this.ValidateAdd();
      }
    }

    public void DeleteGroup() {
      var service = new DialogService();
      var mainInstruction = string.Empty;

      if(_group.Sites.Count > 0) {
        mainInstruction = string.Format(Strings.messageBox_deleteGroupWithSitesInstruction, _group.Name, _group.Sites.Count);
      }
      else {
        mainInstruction = string.Format(Strings.messageBox_deleteGroupNoSitesInstruction, _group.Name);
      }

      service.ShowTaskDialog(mainInstruction, Strings.messageBox_deleteGroupTitle, null, TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No, TaskDialogStandardIcon.Warning, (res) => {
        if(res == TaskDialogResult.Yes && LocalRepository.Instance.RemoveGroup(_group)) {
          LocalRepository.Instance.Save();

          if(SettingsP.Default.DefaultBookmarkGroup == _group.Identifier) {
            SettingsP.Default.DefaultBookmarkGroup = (this.MasterViewModel as SiteManagerViewModel).AllGroups.ElementAt(0).Identifier;
            SettingsP.Default.Save();
          }

          var message = new GroupRemovedMessage(this, this.MasterViewModel, _group);
          MessageAggregator.Default.Publish(message);

          var bookmarksMsg = new StartBookmarkSyncMessage(SettingsP.Default.BackupBookmarksOnline);
          MessageAggregator.Default.Publish(bookmarksMsg);
        }
      });
    }

    public void Save() {
      if(this.IsNewGroup) {
        if(LocalRepository.Instance.AddGroup(_group)) {
          LocalRepository.Instance.Save();

          var message = new GroupAddedMessage(this, this.MasterViewModel, _group);
          MessageAggregator.Default.Publish(message);
        }
      }
      else {

        LocalRepository.Instance.Save();

        var message = new GroupEditedMessage(this, this.MasterViewModel, _group);
        MessageAggregator.Default.Publish(message);
      }

      var msg = new StartBookmarkSyncMessage(SettingsP.Default.BackupBookmarksOnline);
      MessageAggregator.Default.Publish(msg);
    }

    protected override void OnDispose() {
      if(this.AllSites != null) {
        foreach(var vm in this.AllSites) {
          vm.Dispose();
        }

        this.AllSites.Clear();
      }

      this.ValidateEditCommand = null;
      this.DeleteGroupCommand  = null;
      this.ValidateAddCommand  = null;
      this.EditGroupCommand    = null;

      MessageAggregator.Default.Unsubscribe(this);
    }

    private void CreateSites() {
      if(this.AllSites != null) {
        foreach(var vm in this.AllSites) {
          vm.Dispose();
        }
      }

      var sites = LocalRepository.Instance.GetSites(this.Group)
                                                 .Select(site => new SiteViewModel(site, this.MasterViewModel))
                                                 .ToList();

      this.AllSites = new ObservableCollection<SiteViewModel>(sites);
    }

    private void SiteAddedToGroup(SiteAddedMessage m) {
      if(_group.Sites.Contains(m.AddedSite)) {
        this.CreateSites();
        this.OnPropertyChanged("AllSites");
        this.OnPropertyChanged("HasSites");
      }
    }

    private void SiteRemovedFromGroup(SiteRemovedMessage m) {
      if(m == null) { return; }

      if((m.Target as Group).Identifier == this.Identifier) {
        this.CreateSites();
        this.OnPropertyChanged("AllSites");
        this.OnPropertyChanged("HasSites");
      }
    }

    #endregion
  }
}
