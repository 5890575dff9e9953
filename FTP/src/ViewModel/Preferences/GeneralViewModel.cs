/*
 * Backs the general preferences pane: interface language, default bookmark group, hidden files,
 * delete behaviour and notifications, each stored in the application settings. The group choices
 * are view models built from the local repository without the history group. Messages from the
 * aggregator drive them: the list is rebuilt when a group is added and pruned when one is removed.
 * The default group is stored as an identifier, and the selected group is looked up from it on
 * every read, so the setting rather than the field decides the selection.
 */
using SybeTra.Mvvm;
using Microsoft.WindowsAPICodePack.Dialogs;
using FTP.Managers;
using FTP.Messages;
using FTP.Properties;
using FTP.Resources.Local;
using FTP.Shared;
using FTP.ViewModel.SiteManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using LocalStrings = FTP.Managers.LocalizationManager;

namespace FTP.ViewModel.Preferences
{
    public class GeneralViewModel : PaneViewModel
    {
        #region Fields
        private GroupViewModel _selectedGroup;
        #endregion

        #region Construction
        public GeneralViewModel()
            : base()
        {
            Name = Strings.options_generalTitle;
            Information = Strings.options_generalInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_general.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_general_over.png";

            // An invariant culture in the settings is treated as unset and replaced by the default
            // UI culture, which is saved immediately.
            if (Settings.Default.Culture == CultureInfo.InvariantCulture)
            {
                Settings.Default.Culture = LocalizationManager.DefaultUICulture;
                Settings.Default.Save();
            }

            // The groups must exist before SelectedGroup is assigned, since GetDefaultGroup
            // searches AllGroups.
            CreateGroups();
            SelectedGroup = GetDefaultGroup();

            SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<GroupAddedMessage>(this, GroupAddedToRepository);
            SybeTra.Mvvm.Messenger.MessageAggregator.Default.Subscribe<GroupRemovedMessage>(this, GroupRemovedFromRepository);
        }
        #endregion

        #region Properties
        public ObservableCollection<GroupViewModel> AllGroups { get; private set; }

        public List<CultureInfo> AvailableCultures
        {
            get
            {
                return LocalizationManager.AvailableCultures;
            }
        }

        public CultureInfo SelectedCulture
        {
            get { return Settings.Default.Culture; }
            set
            {
                // Choosing the language already in use does nothing. Any other choice is saved,
                // and a notice is shown in the newly chosen language, since its strings are
                // fetched for value rather than the current culture.
                if (value != LocalizationManager.CurrentUICulture)
                {
                    Settings.Default.Culture = value;
                    Settings.Default.Save();

                    DialogService ds = new DialogService();
                    ds.ShowTaskDialog(
                        LocalizationManager.GetString("messageBox_languageChangeInstruction", value),
                        LocalizationManager.GetString("messageBox_languageChangeTitle", value),
                        null,
                        TaskDialogStandardButtons.Ok,
                        TaskDialogStandardIcon.Information, null);
                }
            }
        }

        public GroupViewModel SelectedGroup
        {
            get
            {
                // Recomputed from the stored identifier on every read, overwriting the field; null
                // when the stored identifier matches no group.
                _selectedGroup = GetDefaultGroup();
                return _selectedGroup;
            }
            set
            {
                // Null is ignored, so an empty selection never overwrites the stored default.
                if (_selectedGroup == value || value == null)
                    return;

                _selectedGroup = value;
                Settings.Default.DefaultBookmarkGroup = _selectedGroup.Identifier;

                OnPropertyChanged("SelectedGroup");
            }
        }

        public bool ViewHiddenFiles
        {
            get { return Settings.Default.ViewHiddenFiles; }
            set
            {
                Settings.Default.ViewHiddenFiles = value;

                OnPreferenceChanged("ViewHiddenFiles");
            }
        }

        public bool DeletePermanently
        {
            // The bound value is the negation of the stored setting: true in the view is saved as
            // false, and the reverse.
            get { return !Settings.Default.DeletePermanently; }
            set
            {
                Settings.Default.DeletePermanently = !value;

                OnPreferenceChanged("DeletePermanently");
            }
        }

        public bool ShowNotifications
        {
            get { return Settings.Default.ShowNotifications; }
            set
            {
                Settings.Default.ShowNotifications = value;

                OnPreferenceChanged("ShowNotifications");
            }
        }

        public bool IsShowNotificationVisible
        {
            // Lets the view hide the notification option when Notification reports no toaster.
            get { return Notification.IsToasterAvailable; }
        }
        #endregion

        /// <summary>
        /// Deletes resources used by the view model.
        /// </summary>
        protected override void OnDispose()
        {
            // Each group view model is disposed before the collection is emptied, and then every
            // message subscription of this instance is dropped.
            foreach(var group in AllGroups) 
            {
                group.Dispose();   
            }

            AllGroups.Clear();

            SybeTra.Mvvm.Messenger.MessageAggregator.Default.Unsubscribe(this);
        }

        #region Methods
        #region Event handlers
        private void GroupAddedToRepository(GroupAddedMessage m)
        {
            // A new collection replaces the old one, so the old view models are disposed only
            // after the swap, and AllGroups is announced as a whole. SelectedGroup finds its match
            // in the new list through the stored identifier.
            var oldGroups = AllGroups;
            CreateGroups();
            foreach (var group in oldGroups)
            {
                group.Dispose();
            }
            OnPropertyChanged("AllGroups");
        }

        private void GroupRemovedFromRepository(GroupRemovedMessage m)
        {
            GroupViewModel removedGroupVm = null;
            // If several view models wrap the removed group, the last one found is removed.
            foreach (GroupViewModel vm in AllGroups)
            {
                if (vm.Group == m.RemovedGroup)
                {
                    removedGroupVm = vm;
                }
            }
            if (removedGroupVm != null)
            {
                AllGroups.Remove(removedGroupVm);
                removedGroupVm.Dispose();
            }

            // Reset to default if needed
            if (SelectedGroup == null || 
                (SelectedGroup != null && m.RemovedGroup == SelectedGroup.Group))
            {
                Settings.Default.DefaultBookmarkGroup = Guid.Empty;
                SelectedGroup = GetDefaultGroup();
            }
        }
        #endregion

        private void CreateGroups()
        {
            // The history group is left out, so it can never become the default.
            var groups = LocalRepository.Instance.GetGroups().
                Where(grp => grp != LocalRepository.Instance.HistoryGroup).
                Select(grp => new GroupViewModel(grp)).ToList();

            AllGroups = new ObservableCollection<GroupViewModel>(groups);
        }

        private GroupViewModel GetDefaultGroup()
        {
            // Guid.Empty means no default was chosen and gives the first group, or null with no
            // groups; any other identifier gives the matching group, or null once that group is
            // gone.
            if (Settings.Default.DefaultBookmarkGroup.Equals(Guid.Empty))
            {
                if (AllGroups.Count == 0)
                {
                    return null;
                }

                return AllGroups.ElementAt(0);
            }

            return AllGroups.FirstOrDefault(g => g.Identifier.Equals(Settings.Default.DefaultBookmarkGroup));
        }
        #endregion
    }
}
