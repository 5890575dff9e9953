/*
 * Wraps one bookmark group from LocalRepository for the site manager. It exposes the group's name,
 * its state flags and a collection of SiteViewModel built from the repository's sites for that
 * group, along with commands to rename the group, delete it, add a site and clear history. Saving
 * and deleting write to LocalRepository, then publish group messages and a
 * StartBookmarkSyncMessage through MessageAggregator.Default so other view models and bookmark
 * sync can react. The instance also subscribes to site added and removed messages and rebuilds
 * AllSites whenever one concerns its group. Dispose releases the site view models and the
 * subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using FTP.Managers;
using FTP.Messages;
using FTP.Properties;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.Resources.Local;
using FTP.Shared;

namespace FTP.ViewModel.SiteManager
{
    public class GroupViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped model, never null after construction. It is compared by reference against
        /// the repository's favorites and history groups to decide its display name and whether it
        /// can be deleted.
        /// </summary>
        private readonly Group _group;

        private RelayCommand<KeyEventArgs> _validateEditCommand;
        private RelayCommand _deleteGroupCommand;
        private RelayCommand _validateAddCommand;
        private RelayCommand _editGroupCommand;
        private RelayCommand _newSiteCommand;
        private RelayCommand _cleanHistoryCommand;

        /// <summary>
        /// These are UI state flags only; each setter below raises its change notification only
        /// when the value actually changes.
        /// </summary>
        private bool _isSelected;
        private bool _isOver;
        private bool _isEditing;
        private bool _canDelete;

        #region Constructors

        /// <summary>
        /// NewSiteCommand and DeleteGroup cast MasterViewModel to SiteManagerViewModel and read its
        /// lists. It is stored before group is checked for null.
        /// </summary>
        public GroupViewModel(Group group, ViewModelBase masterViewModel)
        {
            MasterViewModel = masterViewModel;

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            _group = group;

            // The built-in favorites and history groups, matched by reference, cannot be deleted;
            // every other group can.
            if (_group == LocalRepository.Instance.FavoritesGroup || _group == LocalRepository.Instance.HistoryGroup)
            {
                CanDelete = false;
            }
            else
            {
                CanDelete = true;
            }

            // Enter or Escape in the name editor ends editing through ValidateAdd.
            // EditGroupCommand only switches the name into edit mode.
            ValidateEditCommand = new RelayCommand<KeyEventArgs>((KeyEventArgs e) => ValidateEdit(e), (KeyEventArgs e) => true);
            DeleteGroupCommand = new RelayCommand(() => DeleteGroup(), () => true);
            ValidateAddCommand = new RelayCommand(() => ValidateAdd(), () => true);
            EditGroupCommand = new RelayCommand(() => IsEditing = true, () => true);
            // Prepares a new site in this group. The site manager's edit screen is preset to its
            // currently selected protocol and group by index. A fresh Site gets that protocol's
            // identifier and default port, with passive mode and kept password turned on, and
            // EditSiteMessage then hands it to whoever opens the editor.
            NewSiteCommand = new RelayCommand(() =>
            {
                SiteManagerViewModel viewModel = MasterViewModel as SiteManagerViewModel;
                ProtocolViewModel protocol = viewModel.Protocols.ElementAt(viewModel.SelectedProtocolIndex);
                viewModel.EditSite.SelectedProtocol = viewModel.Protocols[viewModel.SelectedProtocolIndex].Protocol;
                viewModel.EditSite.SelectedGroup = viewModel.AllGroups[viewModel.SelectedIndex];

                Site site = new Site
                {
                    Protocol = protocol.Protocol.Identifier, 
                    UsePassiveMode = true,
                    KeepPassword = true,
                    Port = protocol.Protocol.DefaultPort
                }; 
                EditSiteMessage message = new EditSiteMessage(new SiteViewModel(site, MasterViewModel), MasterViewModel, site);
                MessageAggregator.Default.Publish(message);
            }, 
                () => true);

            // These subscriptions let sites added or removed later trigger a rebuild; OnDispose
            // removes them.
            MessageAggregator.Default.Subscribe<SiteAddedMessage>(this, SiteAddedToGroup);
            MessageAggregator.Default.Subscribe<SiteRemovedMessage>(this, SiteRemovedFromGroup);

            // Fills AllSites so that HasSites and bindings see a non-null collection right after
            // construction.
            CreateSites();
        }

        /// <summary>
        /// Without a master view model, NewSiteCommand and DeleteGroup have no site manager whose
        /// lists they can read.
        /// </summary>
        public GroupViewModel(Group group) : this(group, null)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// CreateSites replaces this collection as a whole rather than editing it, so bindings
        /// learn of changes from the AllSites property change raised by the message handlers.
        /// </summary>
        public ObservableCollection<SiteViewModel> AllSites { get; private set; }

        public bool HasSites
        {
            get { return AllSites.Count > 0; }
        }

        public string EmptyGroupText
        {
            // Depends on Name, which is why the Name setter also raises EmptyGroupText.
            get { return string.Format(Strings.siteManager_emptyGroupText, Name); }
        }

        public string CreateFavoritesText
        {
            get { return Strings.siteManager_createFavorites;  }
        }

        public Group Group
        {
            get { return _group; }
        }

        /// <summary>
        /// Favorites and history show localized names from Strings, whatever their stored Name;
        /// other groups show _group.Name. The setter writes the model without comparing or
        /// persisting; Save does the persisting.
        /// </summary>
        public string Name
        {
            get
            {
                if (_group == LocalRepository.Instance.FavoritesGroup)
                {
                    return Strings.siteManager_favorites;
                }
                if (_group == LocalRepository.Instance.HistoryGroup)
                {
                    return Strings.siteManager_history;
                }
                return _group.Name;
            }
            set 
            {
                _group.Name = value;
                OnPropertyChanged("Name"); 
                OnPropertyChanged("EmptyGroupText");
            }
        }

        public Guid Identifier
        {
            get { return _group.Identifier; } 
            set 
            {
                if (value == _group.Identifier)
                {
                    return;
                }
                _group.Identifier = value; 
                OnPropertyChanged("Identifier"); 
            }
        }

        public string Image
        {
            get { return _group.Image; }
        }

        /// <summary>
        /// Reference comparison against the repository's history group; CanClearHistory relies on
        /// it.
        /// </summary>
        public bool IsHistoryGroup
        {
            get { return (_group == LocalRepository.Instance.HistoryGroup); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value; 
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsOver
        {
            get { return _isOver; }
            set
            {
                if (value == _isOver)
                {
                    return;
                }
                _isOver = value;
                OnPropertyChanged("IsOver");
            }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                if (value == _isEditing)
                {
                    return;
                }
                _isEditing = value;
                OnPropertyChanged("IsEditing");
            }
        }

        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                if (value == _canDelete)
                {
                    return;
                }
                _canDelete = value;
                OnPropertyChanged("CanDelete");
            }
        }

        /// <summary>
        /// True while the group is not yet stored in LocalRepository, which makes Save add it
        /// instead of announcing an edit.
        /// </summary>
        private bool IsNewGroup
        {
            get { return !LocalRepository.Instance.ContainsGroup(_group); }
        }

        /// <summary>
        /// A group whose name is null or empty is never saved by ValidateAdd.
        /// </summary>
        private bool CanSave
        {
            get { return !String.IsNullOrEmpty(_group.Name); }
        }

        /// <summary>
        /// Created on first access. It can run only for the history group, and only while that
        /// group holds at least one site.
        /// </summary>
        public RelayCommand CleanHistoryCommand
        {
            get
            {
                if (_cleanHistoryCommand == null)
                {
                    _cleanHistoryCommand = new RelayCommand(() => ClearHistory(), () => CanClearHistory());
                }
                return _cleanHistoryCommand;
            }
        }

        public RelayCommand EditGroupCommand
        {
            get
            {
                return _editGroupCommand;
            }
            set
            {
                if (_editGroupCommand == value)
                {
                    return;
                }
                _editGroupCommand = value;
                OnPropertyChanged("EditGroupCommand");
            }
        }

        public RelayCommand<KeyEventArgs> ValidateEditCommand
        {
            get
            {
                return _validateEditCommand;
            }
            set
            {
                if (_validateEditCommand == value)
                {
                    return;
                }
                _validateEditCommand = value;
                OnPropertyChanged("ValidateEditCommand");
            }
        }

        public RelayCommand DeleteGroupCommand
        {
            get
            {
                return _deleteGroupCommand;
            }
            set
            {
                if (_deleteGroupCommand == value)
                {
                    return;
                }
                _deleteGroupCommand = value;
                OnPropertyChanged("DeleteGroupCommand");
            }
        }

        public RelayCommand ValidateAddCommand
        {
            get
            {
                return _validateAddCommand;
            }
            set
            {
                if (_validateAddCommand == value)
                {
                    return;
                }
                _validateAddCommand = value;
                OnPropertyChanged("ValidateAddCommand");
            }
        }

        public RelayCommand NewSiteCommand
        {
            get
            {
                return _newSiteCommand;
            }
            set
            {
                if (_newSiteCommand == value)
                {
                    return;
                }
                _newSiteCommand = value;
                OnPropertyChanged("NewSiteCommand");
            }
        }

        #endregion

        #region Generic methods

        /// <summary>
        /// Removes every history site from the repository and disposes its view model, then saves
        /// once. The SiteRemovedMessage targets this group, so SiteRemovedFromGroup on this same
        /// instance matches the identifier and rebuilds AllSites from the now-empty repository
        /// list.
        /// </summary>
        private void ClearHistory()
        {
            foreach (SiteViewModel site in AllSites)
            {
                LocalRepository.Instance.RemoveSite(site.Site);
                site.Dispose();
            }
            LocalRepository.Instance.Save();

            SiteRemovedMessage message = new SiteRemovedMessage(this, Group, null);
            MessageAggregator.Default.Publish(message);
        }

        private bool CanClearHistory()
        {
            if (IsHistoryGroup && AllSites.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Ends editing and saves only when editing is on and the name is non-empty. For example,
        /// pressing Enter on an empty name leaves the editor open and writes nothing.
        /// </summary>
        private void ValidateAdd()
        {
            if (IsEditing && CanSave)
            {
                IsEditing = false;
                Save();
            }
        }

        /// <summary>
        /// Both Enter and Escape go through ValidateAdd, so either key commits a non-empty name;
        /// all other keys are ignored.
        /// </summary>
        public void ValidateEdit(KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Escape)
            {
                ValidateAdd();
            }
        }

        /// <summary>
        /// Asks for confirmation in a Yes/No warning task dialog. The dialog text includes the site
        /// count when the group is not empty. All the work happens in the callback, and only on
        /// Yes.
        /// </summary>
        public void DeleteGroup()
        {
            DialogService dialog = new DialogService();
            string title = String.Empty;
            if (_group.Sites.Count > 0)
            {
                title = String.Format(Strings.messageBox_deleteGroupWithSitesInstruction, _group.Name, _group.Sites.Count);
            }
            else
            {
                title = String.Format(Strings.messageBox_deleteGroupNoSitesInstruction, _group.Name);
            }

            dialog.ShowTaskDialog(title, Strings.messageBox_deleteGroupTitle, null, Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.Yes | Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons.No,
                        Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon.Warning, (Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult res) =>
                        {
                            if (res == Microsoft.WindowsAPICodePack.Dialogs.TaskDialogResult.Yes)
                            {

                                // Nothing is saved or published when the repository reports that
                                // the group was not removed.
                                if (LocalRepository.Instance.RemoveGroup(_group))
                                {
                                    LocalRepository.Instance.Save();
                                    //If the group was defined as default bookmark group, unsave that bookmark
                                    if (FTP.Properties.Settings.Default.DefaultBookmarkGroup == _group.Identifier)
                                    {
                                        // Falls back to the first group in the site manager's list
                                        // as the default bookmark group and persists that setting.
                                        FTP.Properties.Settings.Default.DefaultBookmarkGroup = (MasterViewModel as SiteManagerViewModel).AllGroups[0].Identifier;
                                        Settings.Default.Save();
                                    }

                                    GroupRemovedMessage message = new GroupRemovedMessage(this, MasterViewModel, _group);
                                    MessageAggregator.Default.Publish(message);
                                    // Sync is requested after the removal, passing on the user's
                                    // online backup setting.
                                    StartBookmarkSyncMessage syncMessage = new StartBookmarkSyncMessage(FTP.Properties.Settings.Default.BackupBookmarksOnline);
                                    MessageAggregator.Default.Publish(syncMessage);
                                }
                            }
                        }, null
            );
        }

        /// <summary>
        /// A new group is added to the repository and announced with GroupAddedMessage, but only if
        /// AddGroup succeeds. An existing group is saved and announced with GroupEditedMessage. A
        /// StartBookmarkSyncMessage is published in both branches, even when AddGroup fails.
        /// </summary>
        public void Save()
        {
            if (IsNewGroup)
            {
                if (LocalRepository.Instance.AddGroup(_group))
                {
                    LocalRepository.Instance.Save();
                    GroupAddedMessage message = new GroupAddedMessage(this, MasterViewModel, _group);
                    MessageAggregator.Default.Publish(message);
                }
            }
            else
            {
                LocalRepository.Instance.Save();
                GroupEditedMessage message = new GroupEditedMessage(this, MasterViewModel, _group);
                MessageAggregator.Default.Publish(message);
            }

            StartBookmarkSyncMessage syncMessage = new StartBookmarkSyncMessage(FTP.Properties.Settings.Default.BackupBookmarksOnline);
            MessageAggregator.Default.Publish(syncMessage);
        }

        /// <summary>
        /// Disposes and drops every site view model, clears the command properties and unsubscribes
        /// from MessageAggregator, so the site handlers no longer run on this instance.
        /// </summary>
        protected override void OnDispose()
        {
            if (AllSites != null)
            {
                foreach (SiteViewModel site in AllSites)
                {
                    site.Dispose();
                }
                AllSites.Clear();
            }

            ValidateEditCommand = null;
            DeleteGroupCommand = null;
            ValidateAddCommand = null;
            EditGroupCommand = null;

            MessageAggregator.Default.Unsubscribe(this);
        }

        private void CreateSites()
        {
            // The collection is replaced, not modified, so callers raise AllSites and HasSites
            // themselves. The site view models it held are disposed first.
            if (AllSites != null)
            {
                foreach (SiteViewModel site in AllSites)
                {
                    site.Dispose();
                }
            }
            // Each site that LocalRepository returns for this group gets a new SiteViewModel
            // sharing this group's MasterViewModel.
            var allSites = LocalRepository.Instance.GetSites(Group).Select(site => new SiteViewModel(site, MasterViewModel)).ToList();
            AllSites = new ObservableCollection<SiteViewModel>(allSites);
        }

        /// <summary>
        /// Rebuilds only when the added site is already in this group's Sites list, so messages
        /// about other groups are ignored.
        /// </summary>
        private void SiteAddedToGroup(SiteAddedMessage m)
        {
            if (_group.Sites.Contains(m.AddedSite))
            {
                CreateSites();
                OnPropertyChanged("AllSites");
                OnPropertyChanged("HasSites");
            }
        }

        /// <summary>
        /// Matches the group by Identifier rather than by reference, then rebuilds and raises
        /// AllSites and HasSites so the empty-group text can appear.
        /// </summary>
        private void SiteRemovedFromGroup(SiteRemovedMessage m)
        {
            if (m == null)
            {
                return;
            }
            if ((m.Target as Group).Identifier == Identifier)
            {
                CreateSites();
                OnPropertyChanged("AllSites");
                OnPropertyChanged("HasSites");
            }
        }

        #endregion
    }
}
