/*
 * Wraps one Site from the site manager so that its fields can be bound and edited, and offers edit
 * and delete commands for it. Each property setter writes straight through to the Site passed to
 * the constructor, skips values equal to the current one, and raises a change only when something
 * actually changed. EditSite copies the master view model's selected protocol and group into its
 * EditSite view model and publishes an EditSiteMessage. DeleteSite asks for confirmation in a task
 * dialog; on Yes it removes the site from LocalRepository, saves it, rebuilds the jump list and
 * publishes removal and bookmark-sync messages. OnDispose drops both commands.
 */
namespace FTP.ViewModel.SiteManager
{
    using System;
    using System.Linq;

    using SybeTra.Mvvm.Commands;
    using SybeTra.Mvvm.Messenger;

    using FTP.Data;
    using FTP.Managers;
    using FTP.Messages;
    using FTP.Shared;

    using Microsoft.WindowsAPICodePack.Dialogs;

    using Resources.Local;
    
    using Site = FTP.Managers.Site;

    /// <summary>
    /// The site view model.
    /// </summary>
    public class SiteViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// The wrapped site, set once in the constructor and never null because the constructor
        /// rejects null; every bound property reads and writes this object.
        /// </summary>
        private readonly Site _site;

        private RelayCommand _editSiteCommand;

        private RelayCommand _deleteSiteCommand;

        /// <summary>
        /// Starts false and changes only through IsConnecting, which raises nothing for an equal
        /// value.
        /// </summary>
        private bool _isConnecting;

        #endregion

        /// <summary>
        /// Constructor of the VM.
        /// </summary>
        /// <param name="site">Associated site.</param>
        /// <param name="masterViewModel">Master VM.</param>
        public SiteViewModel(Site site, ViewModelBase masterViewModel)
        {
            // A null site is rejected because every property dereferences _site; masterViewModel
            // is stored without a check, though EditSite depends on it.
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }

            this._site = site;
            this.MasterViewModel = masterViewModel;
            this._isConnecting = false;
           
            // Both commands can always execute; they are assigned through their setters, so a
            // change event is raised for each here as well.
            EditSiteCommand = new RelayCommand(() => this.EditSite(), () => true); 
            DeleteSiteCommand = new RelayCommand(() => this.DeleteSite(), () => true);
        }

        /// <summary>
        /// Gets the site.
        /// </summary>
        public Site Site
        {
            get
            {
                return this._site;
            }
        }

        /// <summary>
        /// Indicates wheher the site is an history item or not.
        /// </summary>
        public bool IsHistory
        {
            get
            {
                // True when the wrapped object's runtime type is HistorySite or derives from it.
                return this._site is HistorySite;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Null and empty names both fall back to the no-name tooltip; a site named Backup
                // gets toolTip_connectTo formatted with Backup.
                if (string.IsNullOrEmpty(Name))
                {
                    return Strings.toolTip_connectToNoName;
                }

                return string.Format(Strings.toolTip_connectTo, Name);
            }
        }

        /// <summary>
        /// Indicates wether the site is currently connecting or not.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                return this._isConnecting;
            }

            set
            {
                // Skipping equal values keeps repeated sets from raising IsConnecting again.
                if (this._isConnecting == value)
                {
                    return;
                }

                this._isConnecting = value;

                OnPropertyChanged("IsConnecting");
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public String Name
        {
            get
            {
                return this._site.Name;
            }

            set
            {
                // String equality compares contents, so setting the same text again raises
                // nothing; the same pattern is used by each property below.
                if (value == this._site.Name)
                {
                    return;
                }

                // Changes the Site object itself, so any other holder of that Site sees the new
                // name at once.
                this._site.Name = value;

                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        public String Url
        {
            get
            {
                return this._site.Url;
            }

            set
            {
                if (value == this._site.Url)
                {
                    return;
                }

                this._site.Url = value;

                OnPropertyChanged("Url");
            }
        }

        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        public String Login
        {
            get
            {
                return this._site.Login;
            }

            set
            {
                if (value == this._site.Login)
                {
                    return;
                }

                this._site.Login = value;

                OnPropertyChanged("Login");
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        public String Password
        {
            get
            {
                return this._site.Password;
            }

            set
            {
                if (value == this._site.Password)
                {
                    return;
                }

                this._site.Password = value;

                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        public Int32 Port
        {
            get
            {
                return this._site.Port;
            }

            set
            {
                if (value == this._site.Port)
                {
                    return;
                }

                this._site.Port = value;

                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// Gets or sets the root dir.
        /// </summary>
        public String RootDir
        {
            get
            {
                return this._site.RootDir;
            }

            set
            {
                if (value == this._site.RootDir)
                {
                    return;
                }

                this._site.RootDir = value;

                OnPropertyChanged("RootDir");
            }
        }

        /// <summary>
        /// Gets or sets the local dir.
        /// </summary>
        public String LocalDir
        {
            get
            {
                return this._site.LocalDir;
            }

            set
            {
                if (value == this._site.LocalDir)
                {
                    return;
                }

                this._site.LocalDir = value;

                OnPropertyChanged("LocalDir");
            }
        }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        public String Protocol
        {
            get
            {
                return this._site.Protocol;
            }

            set
            {
                if (value == this._site.Protocol)
                {
                    return;
                }

                this._site.Protocol = value;

                OnPropertyChanged("Protocol");
                // SiteImage is computed from Protocol, so it is raised together with Protocol to
                // refresh the shown image.
                OnPropertyChanged("SiteImage");
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public Guid Identifier
        {
            get
            { 
                return this._site.Identifier;
            }

            set
            {
                // Guid equality compares values, so assigning an equal identifier raises nothing.
                if (value == this._site.Identifier)
                {
                    return;
                }

                this._site.Identifier = value;

                OnPropertyChanged("Identifier");
            }
        }

        /// <summary>
        /// Gets the site image.
        /// </summary>
        public string SiteImage
        {
            get
            {
                // The image is looked up from the protocol string on every read, so changing
                // Protocol also changes the image; the Protocol setter raises the change for
                // SiteImage.
                return ProtocolFactory.ForName(this._site.Protocol).BigImage;
            }
        }

        /// <summary>
        /// Gets or sets the edit site command.
        /// </summary>
        public RelayCommand EditSiteCommand
        {
            get
            {
                return this._editSiteCommand;
            }

            set
            {
                // Uses reference comparison: assigning the same command instance raises nothing,
                // while the null assignments in OnDispose each raise one change.
                if (this._editSiteCommand == value)
                {
                    return;
                }

                this._editSiteCommand = value;

                OnPropertyChanged("EditSiteCommand");
            }
        }

        /// <summary>
        /// Gets or sets the delete site command.
        /// </summary>
        public RelayCommand DeleteSiteCommand
        {
            get
            {
                return this._deleteSiteCommand;
            }

            set
            {
                if (this._deleteSiteCommand == value)
                {
                    return;
                }

                this._deleteSiteCommand = value;

                OnPropertyChanged("DeleteSiteCommand");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Edits the site.
        /// </summary>
        public void EditSite()
        {          
            // Update the selected group.
            SiteManagerViewModel siteManagerViewModel = MasterViewModel as SiteManagerViewModel;

            // MasterViewModel must be a SiteManagerViewModel here, because the as-cast yields null
            // otherwise and the next member access throws; SelectedProtocolIndex and SelectedIndex
            // must also lie within their collections.
            ProtocolViewModel protocolViewModel =
                siteManagerViewModel.Protocols.ElementAt(siteManagerViewModel.SelectedProtocolIndex);

            // The edit view model takes the protocol currently selected in the master list, not a
            // protocol derived from this site.
            siteManagerViewModel.EditSite.SelectedProtocol =
                siteManagerViewModel.Protocols[siteManagerViewModel.SelectedProtocolIndex].Protocol;

            // The group comes from AllGroups at the master's SelectedIndex, so the edit view opens
            // on whichever group is selected there.
            siteManagerViewModel.EditSite.SelectedGroup = siteManagerViewModel.AllGroups[siteManagerViewModel.SelectedIndex];

            // Publish the message.
            EditSiteMessage editSiteMessage = new EditSiteMessage(this, MasterViewModel, _site);

            // Published after SelectedProtocol and SelectedGroup are set, so handlers find the
            // edit view model already prepared.
            MessageAggregator.Default.Publish(editSiteMessage);
        }

        /// <summary>
        /// Deletes the site for the site manager.
        /// </summary>
        public void DeleteSite()
        {
            DialogService ds = new DialogService();
            string message = string.Empty;
            // Azure and S3 entries are described by display name and login only, while other
            // protocols also show the URL; _site.Protocol must be non-null because Equals is
            // called on it.
            if (_site.Protocol.Equals(FTP.Data.Protocol.Azure.Identifier))
            {
                message = string.Format(
                    Strings.messageBox_deleteConnectionAzureText,
                    FTP.Data.Protocol.Azure.DisplayName,
                    _site.Login);
            }
            else if (_site.Protocol.Equals(FTP.Data.Protocol.S3.Identifier))
            {
                message = string.Format(
                    Strings.messageBox_deleteConnectionS3Text,
                    FTP.Data.Protocol.S3.DisplayName,
                    _site.Login);
            }
            else
            {
                string protocol = string.Empty;
                // Any protocol that is not FTP, Azure or S3 is labelled with the SFTP display
                // name; an FTP site gives messageBox_deleteConnectionText formatted with the FTP
                // name, its URL and its login.
                if (_site.Protocol.Equals(FTP.Data.Protocol.Ftp.Identifier))
                {
                    protocol = FTP.Data.Protocol.Ftp.DisplayName;
                }
                else
                {
                    protocol = FTP.Data.Protocol.Sftp.DisplayName;
                }

                message = string.Format(
                Strings.messageBox_deleteConnectionText,
                protocol,
                _site.Url,
                _site.Login);
            }

            // The callback receives the user's choice, and nothing is changed unless that choice
            // is Yes.
            ds.ShowTaskDialog(
                Strings.messageBox_deleteConnectionInstruction,
                Strings.messageBox_deleteConnectionTitle,
                message,
                TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
                TaskDialogStandardIcon.Warning,
                res => 
                {
                    if (res == TaskDialogResult.Yes)
                    {
                        // Update the local repository to remove the site.
                        Group group = LocalRepository.Instance.GetGroup(_site);
                        // The group was read before this removal, so the removal message can name
                        // the group the site was in; a false result from RemoveSite skips saving,
                        // the jump list and both messages.
                        if (LocalRepository.Instance.RemoveSite(_site))
                        {
                            // Saving Local Repository on site removed.
                            LocalRepository.Instance.Save();

                            // Reload favorite sites to jump list.
                            SiteJumpList.LoadFavoritesSitesToJumpList();

                            // Publish the message.
                            SiteRemovedMessage siteRemovedMessage = new SiteRemovedMessage(this, group, _site);
                            // Subscribers hear which group lost which site only after the
                            // repository has been saved and the jump list reloaded.
                            MessageAggregator.Default.Publish(siteRemovedMessage);

                            // Publish Start Bookmark Sync
                            StartBookmarkSyncMessage bookmarkSyncMessage = new StartBookmarkSyncMessage(
                                Properties.Settings.Default.BackupBookmarksOnline);
                            // The sync message carries the BackupBookmarksOnline setting as it
                            // stands at the time of the deletion.
                            MessageAggregator.Default.Publish(bookmarkSyncMessage);
                        }
                    }
                },
                null);
        }

        #endregion
        #region ViewModelBase Overrides

        /// <summary>
        /// Method called when the ViewModel needs to be disposed.
        /// </summary>
        protected override void OnDispose()
        {
            // Assigning null through the setters raises change events for both commands, so bound
            // controls release them.
            this.EditSiteCommand = null;
            this.DeleteSiteCommand = null;
        }

        #endregion
    }
}
