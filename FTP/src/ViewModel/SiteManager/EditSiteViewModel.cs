/*
 * Edits one site through a working copy: _site holds every field the form binds to, and assigning
 * SourceSite copies an existing site into it. Property setters write straight into the copy and
 * raise change notices; choosing a protocol or an SSL mode also rewrites the port, and CanPasteUrl
 * fills fields from a pasted URL. SaveSite copies the working values back onto the source site, or
 * onto a new copy of a history entry, moves it between groups when needed, saves the repository
 * and publishes messages; Cancel only publishes. The group list is rebuilt whenever the repository
 * reports a group added or removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using FTP.Data;
using FTP.Managers;
using FTP.Messages;
using FTP.Properties;
using FTP.Resources.Local;
using FTP.Shared;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.ViewModel.General;
using FTP.Controls;

using System.Windows;
using System.Text.RegularExpressions;
using Group = FTP.Managers.Group;
using Microsoft.WindowsAPICodePack.Dialogs;
using FTP.Data.Connectors.Exceptions;

namespace FTP.ViewModel.SiteManager
{
	public class EditSiteViewModel : ViewModelBase
	{
		private Site _site;

		private Site _sourceSite;

		private string _localDirectory;

		private string _rootDirectory;

		private RelayCommand _browseCommand;

		private GroupViewModel _selectedGroup;

		private Protocol _selectedProtocol;

		private RelayCommand _saveSiteCommand;

		private RelayCommand _cancelCommand;

		private RelayCommand _selectKeyCommand;

		/// <summary>
		/// A new site starts by keeping its password and using passive mode. The first group, if
		/// any, and the first protocol are preselected, and selecting the protocol also sets Port
		/// to its default. The two subscriptions made here are removed in OnDispose.
		/// </summary>
		public EditSiteViewModel(ViewModelBase masterViewModel)
		{
			this._site = new Site();
			this._site.KeepPassword = true;
			this._site.UsePassiveMode = true;
			base.MasterViewModel = masterViewModel;
			this.BrowseCommand = new RelayCommand(delegate()
			{
				this.Browse();
			}, () => true);
			this.SaveSiteCommand = new RelayCommand(delegate()
			{
				this.SaveSite();
			}, () => this.CanSaveSite());
			this.CancelCommand = new RelayCommand(delegate()
			{
				this.Cancel();
			}, () => true);
			this.CreateGroups();
			bool flag = this.AllGroups.Count > 0;
			if (flag)
			{
				this.SelectedGroup = this.AllGroups.ElementAt(0);
			}
			this.SelectedProtocol = this.Protocols.ElementAt(0);
			MessageAggregator.Default.Subscribe<GroupAddedMessage>(this, new Action<GroupAddedMessage>(this.OnGroupAddedToRepository));
			MessageAggregator.Default.Subscribe<GroupRemovedMessage>(this, new Action<GroupRemovedMessage>(this.OnGroupRemovedFromRepository));
		}

		/// <summary>
		/// Loading a source keeps the group whose name matches the current selection, or falls back
		/// to the first group, so a selected group and at least one group are needed here. Protocol
		/// is chosen before the fields are copied because the SelectedProtocol setter resets Port;
		/// the source's port is copied afterwards and wins.
		/// </summary>
		public Site SourceSite
		{
			set
			{
				this._sourceSite = value;
				bool flag = false;
				foreach (GroupViewModel groupViewModel in this.AllGroups)
				{
					bool flag2 = groupViewModel.Name.Equals(this.SelectedGroup.Name);
					if (flag2)
					{
						this.SelectedGroup = groupViewModel;
						flag = true;
						break;
					}
				}
				bool flag3 = !flag;
				if (flag3)
				{
					this.SelectedGroup = this.AllGroups.ElementAt(0);
				}
				this.SelectedProtocol = this.Protocols.ElementAt(0);
				// ForName maps the stored protocol identifier. The loop keeps the last listed
				// protocol equal to it, and if none is equal the first protocol stays selected.
				Protocol preferedProtocol = ProtocolFactory.ForName(this._sourceSite.Protocol);
				foreach (Protocol protocol in this.Protocols)
				{
					bool flag4 = protocol.Equals(preferedProtocol);
					if (flag4)
					{
						this.SelectedProtocol = protocol;
					}
				}
				this.LocalDirectory = this._sourceSite.LocalDir;
				this.RootDirectory = this._sourceSite.RootDir;
				this._site.EncryptedPassword = this._sourceSite.EncryptedPassword;
				this._site.Identifier = this._sourceSite.Identifier;
				this._site.KeepPassword = this._sourceSite.KeepPassword;
				this._site.Login = this._sourceSite.Login;
				this._site.Name = this._sourceSite.Name;
				this._site.Password = this._sourceSite.Password;
				this._site.Port = this._sourceSite.Port;
				this._site.Protocol = this._sourceSite.Protocol;
				this._site.SslMode = this._sourceSite.SslMode;
				this._site.Url = this._sourceSite.Url;
				this._site.UsePassiveMode = this._sourceSite.UsePassiveMode;
				this._site.KeyPath = this._sourceSite.KeyPath;
				this._site.KeepPassphrase = this._sourceSite.KeepPassphrase;
				this._site.EncryptedPassphrase = this._sourceSite.EncryptedPassphrase;
				this._site.Passphrase = this._sourceSite.Passphrase;

				// Fields written directly into _site bypass the property setters, so these notices
				// make bindings read them again; LocalDirectory and RootDirectory already raised
				// their own.
				this.OnPropertyChanged("Name");
				this.OnPropertyChanged("Url");
				this.OnPropertyChanged("Port");
				this.OnPropertyChanged("Login");
                this.OnPropertyChanged("Password");
				this.OnPropertyChanged("DontSavePassword");
				this.OnPropertyChanged("UsePassiveMode");
				this.OnPropertyChanged("Ssl");
				this.OnPropertyChanged("KeyPath");
                this.OnPropertyChanged("HasSshKey");
			}
		}

		public Site Site
		{
			get
			{
				return this._site;
			}
		}

		/// <summary>
		/// Choosing a group is offered only when there is more than one.
		/// </summary>
		public bool CanSelectGroup
		{
			get
			{
				return this.AllGroups.Count > 1;
			}
		}

		public ObservableCollection<GroupViewModel> AllGroups { get; private set; }

		/// <summary>
		/// A new list is built from ProtocolFactory.KnownProtocols on every read, leaving out any
		/// protocol whose runtime type is that of Protocol.Local.
		/// </summary>
		public List<Protocol> Protocols
		{
			get
			{
				return (from ptc in ProtocolFactory.KnownProtocols
				where ptc.GetType() != Protocol.Local.GetType()
				select ptc).ToList<Protocol>();
			}
		}

		public GroupViewModel SelectedGroup
		{
			get
			{
				return this._selectedGroup;
			}
			set
			{
				bool flag = this._selectedGroup == value;
				if (!flag)
				{
					this._selectedGroup = value;
					this.OnPropertyChanged("SelectedGroup");
				}
			}
		}

		public Protocol SelectedProtocol
		{
			get
			{
				return this._selectedProtocol;
			}
			// A different protocol overwrites Port with its default and refreshes the image,
			// default-port and default-URL bindings, which all read SelectedProtocol.
			set
			{
				bool flag = this._selectedProtocol == value;
				if (!flag)
				{
					this._selectedProtocol = value;
					this.Port = this._selectedProtocol.DefaultPort;
					this.OnPropertyChanged("SelectedProtocolImage");
					this.OnPropertyChanged("DefaultPort");
					this.OnPropertyChanged("DefaultUrl");
					this.OnPropertyChanged("SelectedProtocol");
				}
			}
		}

		public string Name
		{
			get
			{
				return this._site.Name;
			}
			set
			{
				bool flag = this._site.Name == value;
				if (!flag)
				{
					this._site.Name = value;
					this.OnPropertyChanged("Name");
				}
			}
		}

		public string LocalDirectory
		{
			get
			{
				return this._localDirectory;
			}
			set
			{
				this._localDirectory = value;
				this._site.LocalDir = this._localDirectory;
				this.OnPropertyChanged("LocalDirectory");
			}
		}

		public string RootDirectory
		{
			get
			{
				return this._rootDirectory;
			}
			set
			{
				this._rootDirectory = value;
				this._site.RootDir = this._rootDirectory;
				this.OnPropertyChanged("RootDirectory");
			}
		}

		/// <summary>
		/// Picking a mode rewrites Port: None or Explicit give 21 and any other mode gives 990, so
		/// Implicit yields 990 and any port typed before is replaced.
		/// </summary>
		public SslMode Ssl
		{
			get
			{
				return this._site.SslMode;
			}
			set
			{
				this._site.SslMode = value;
				bool flag = this._site.SslMode == SslMode.None || this._site.SslMode == SslMode.Explicit;
				if (flag)
				{
					this.Port = 21;
				}
				else
				{
					this.Port = 990;
				}
				this.OnPropertyChanged("Ssl");
			}
		}

		public bool UsePassiveMode
		{
			get
			{
				return this._site.UsePassiveMode;
			}
			set
			{
				this._site.UsePassiveMode = value;
				this.OnPropertyChanged("UsePassiveMode");
			}
		}

		/// <summary>
		/// This is the inverse of KeepPassword. Turning it on clears Password through its setter,
		/// so the password box empties as well.
		/// </summary>
		public bool DontSavePassword
		{
			get
			{
				return !this._site.KeepPassword;
			}
			set
			{
				this._site.KeepPassword = !value;
				bool flag = !this._site.KeepPassword;
				if (flag)
				{
					this.Password = null;
				}
				this.OnPropertyChanged("DontSavePassword");
			}
		}

		public string SelectedProtocolImage
		{
			get
			{
				return this.SelectedProtocol.BigImage;
			}
		}

		public string DefaultUrl
		{
			get
			{
				return this.SelectedProtocol.DefaultUrl;
			}
		}

		public string DefaultPort
		{
			get
			{
				return this.SelectedProtocol.DefaultPort.ToString();
			}
		}

		public string DefaultLocalPath
		{
			get
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
			}
		}

		public string Url
		{
			get
			{
				return this._site.Url;
			}
			set
			{
				bool flag = value == this._site.Url;
				if (!flag)
				{
					this._site.Url = value;
					this.OnPropertyChanged("Url");
				}
			}
		}

		public string Login
		{
			get
			{
				return this._site.Login;
			}
			set
			{
				bool flag = value == this._site.Login;
				if (!flag)
				{
					this._site.Login = value;
					this.OnPropertyChanged("Login");
				}
			}
		}

		public string Password
		{
			get
			{
				return this._site.Password;
			}
			set
			{
				bool flag = value == this._site.Password;
				if (!flag)
				{
					this._site.Password = value;
					this.OnPropertyChanged("Password");
				}
			}
		}

		public int Port
		{
			get
			{
				return this._site.Port;
			}
			set
			{
				bool flag = value == this._site.Port;
				if (!flag)
				{
					this._site.Port = value;
					this.OnPropertyChanged("Port");
				}
			}
		}

        /// <summary>
        /// True when KeyPath is neither null nor empty; BrowseOrRemoveKey uses it to choose between
        /// removing the key and browsing for one.
        /// </summary>
        public bool HasSshKey
        {
            get
            {
				if (!String.IsNullOrEmpty(this._site.KeyPath))
					return true;
                else
					return false;
            }
        }

		public string KeyPath
		{
			get
			{
				return this._site.KeyPath;
			}
			set
			{
				_site.KeyPath = value;
			}
		}

		public string Passphrase
		{
			get
			{
				return this._site.Passphrase;
			}
			set
			{
				_site.Passphrase = value;
			}
		}

		public RelayCommand BrowseCommand
		{
			get
			{
				return this._browseCommand;
			}
			set
			{
				bool flag = this._browseCommand == value;
				if (!flag)
				{
					this._browseCommand = value;
					this.OnPropertyChanged("BrowseCommand");
				}
			}
		}

		public RelayCommand SaveSiteCommand
		{
			get
			{
				return this._saveSiteCommand;
			}
			set
			{
				bool flag = this._saveSiteCommand == value;
				if (!flag)
				{
					this._saveSiteCommand = value;
					this.OnPropertyChanged("SaveSiteCommand");
				}
			}
		}

		public RelayCommand CancelCommand
		{
			get
			{
				return this._cancelCommand;
			}
			set
			{
				bool flag = this._cancelCommand == value;
				if (!flag)
				{
					this._cancelCommand = value;
					this.OnPropertyChanged("CancelCommand");
				}
			}
		}

		/// <summary>
		/// Created on first read and then cached.
		/// </summary>
		public RelayCommand SelectKeyCommand
		{
			get
			{
				bool flag = this._selectKeyCommand == null;
				if (flag)
				{
					this._selectKeyCommand = new RelayCommand(delegate()
					{
						this.BrowseOrRemoveKey();
					}, () => true);
				}
				return this._selectKeyCommand;
			}
		}

		public bool CanPasteUrl(string text)
		{
			int length = text.IndexOf("://");
			bool flag = length > 0;
			if (flag)
			{
				Protocol newProtocol = ProtocolFactory.ForScheme(text.Substring(0, length));
				bool flag2 = newProtocol != null;
				if (flag2)
				{
					foreach (Protocol protocol in this.Protocols)
					{
						bool flag3 = protocol.Equals(newProtocol);
						if (flag3)
						{
							this.SelectedProtocol = protocol;
						}
					}
				}
			}
			Match match = new Regex(this.SelectedProtocol.UrlFormat).Match(text);
			bool isFullMatch = match.Length == text.Length;
			if (isFullMatch)
			{
				// Ssl is set first because its setter overwrites Port; the port from the URL or
				// the protocol default below then replaces that value.
				this.Ssl = SslMode.None;
				this.Url = match.Groups["domain"].Value;
				this.Login = match.Groups["login"].Value;
				this.Password = match.Groups["pwd"].Value;
				bool flag4 = !string.IsNullOrEmpty(match.Groups["port"].Value);
				if (flag4)
				{
					this.Port = Convert.ToInt32(match.Groups["port"].Value);
				}
				else
				{
					this.Port = this.SelectedProtocol.DefaultPort;
				}
				// Implicit SSL applies only when the URL used the protocol's secure scheme and
				// that scheme differs from the plain one. Setting Implicit moves Port to 990
				// through the Ssl setter, so a port written in the URL is applied again; with no
				// port in the URL the result is 990.
				bool flag5 = match.Groups["scheme"].Value == this.SelectedProtocol.SecureScheme && this.SelectedProtocol.SecureScheme != this.SelectedProtocol.Scheme;
				if (flag5)
				{
					this.Ssl = SslMode.Implicit;
					bool flag6 = !string.IsNullOrEmpty(match.Groups["port"].Value);
					if (flag6)
					{
						this.Port = Convert.ToInt32(match.Groups["port"].Value);
					}
				}
				// RootDirectory is reset first so a path from an earlier paste does not survive a
				// URL without one.
				this.RootDirectory = null;
				bool flag7 = !string.IsNullOrEmpty(match.Groups["path"].Value);
				if (flag7)
				{
					this.RootDirectory = match.Groups["path"].Value;
				}
				return true;
			}
			this.Url = string.Empty;
			this.Login = string.Empty;
			this.Password = string.Empty;
			this.Ssl = SslMode.None;
			this.Port = 0;
			return false;
		}

		/// <summary>
		/// Disposes and clears the group view models, drops the three commands set in the
		/// constructor and removes every messenger subscription of this instance.
		/// </summary>
		protected override void OnDispose()
		{
			foreach (GroupViewModel groupViewModel in this.AllGroups)
			{
				groupViewModel.Dispose();
			}
			this.AllGroups.Clear();
			this.BrowseCommand = null;
			this.SaveSiteCommand = null;
			this.CancelCommand = null;
			MessageAggregator.Default.Unsubscribe(this);
		}

		/// <summary>
		/// Any group change replaces AllGroups with a new collection, so AllGroups itself is
		/// announced. The earlier selection is not kept: the first group is selected, and
		/// ElementAt(0) throws if no group other than the history group remains.
		/// </summary>
		private void OnGroupAddedToRepository(GroupAddedMessage m)
		{
			foreach (GroupViewModel groupViewModel in this.AllGroups)
			{
				groupViewModel.Dispose();
			}
			this.CreateGroups();
			this.SelectedGroup = this.AllGroups.ElementAt(0);
			this.OnPropertyChanged("AllGroups");
			this.OnPropertyChanged("CanSelectGroup");
		}

		private void OnGroupRemovedFromRepository(GroupRemovedMessage m)
		{
			foreach (GroupViewModel groupViewModel in this.AllGroups)
			{
				groupViewModel.Dispose();
			}
			this.CreateGroups();
			this.SelectedGroup = this.AllGroups.ElementAt(0);
			this.OnPropertyChanged("AllGroups");
			this.OnPropertyChanged("CanSelectGroup");
		}

		/// <summary>
		/// Every repository group except the history group is wrapped. Assigning a new collection
		/// raises no notice on its own, so the handlers that rebuild later announce AllGroups
		/// themselves.
		/// </summary>
		private void CreateGroups()
		{
			List<GroupViewModel> groups = (from grp in LocalRepository.Instance.GetGroups()
			where grp != LocalRepository.Instance.HistoryGroup
			select new GroupViewModel(grp)).ToList<GroupViewModel>();
			this.AllGroups = new ObservableCollection<GroupViewModel>(groups);
		}

		/// <summary>
		/// Only an Ok result changes LocalDirectory; a cancelled dialog leaves it unchanged.
		/// </summary>
		private void Browse()
		{
			DialogService ds = new DialogService();
			ds.ShowFolderBrowser(delegate(CommonFileDialogResult res, string fileName)
			{
				bool flag = res == CommonFileDialogResult.Ok;
				if (flag)
				{
					this.LocalDirectory = fileName;
				}
			});
		}
		

		/// <summary>
		/// With a key set, this removes it. Otherwise it opens a file picker and checks the chosen
		/// file with SshConnector.TryOpenKey before storing its path.
		/// </summary>
		private void BrowseOrRemoveKey()
		{
			if (HasSshKey)
            {
				this.KeyPath = String.Empty;
				OnPropertyChanged("HasSshKey");
			}
			else
            {
				OnPropertyChanged("HasSshKey");
				DialogService ds = new DialogService();
				string pkFilename = null;
				// pkFilename is read right after ShowOpenFile returns, so only a choice reported
				// through the callback before that return is used.
				ds.ShowOpenFile(delegate (CommonFileDialogResult res, string fileName)
				{
					if (res == CommonFileDialogResult.Ok)
						pkFilename = fileName;
				});
				

				if (!string.IsNullOrEmpty(pkFilename))
				{
					try
					{
						SshConnector.TryOpenKey(pkFilename);
						this.KeyPath = pkFilename;
					}
					catch (ConnectorException ex)
					{
						// Key errors are told apart by exact message text. Any other
						// ConnectorException is shown and leaves KeyPath unchanged.
						if (ex.Message.Equals("Invalid Ssh Private Key"))
						{
							ds.ShowTaskDialog(Strings.siteEditor_invalidPrivateKeyTitle, Strings.messageBox_errorTitle, Strings.siteEditor_invalidPrivateKeyInformation, TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning, null, null);
						}
						else
						{
							if (ex.Message.Equals("Empty passphrase"))
							{
								AskPassphraseViewModel askPassphraseViewModel = new AskPassphraseViewModel(pkFilename, true);
								AskPassphraseDialog dlg = new AskPassphraseDialog();
								askPassphraseViewModel.AssociatedWindow = dlg;
								dlg.Owner = Application.Current.MainWindow;
								dlg.DataContext = askPassphraseViewModel;
								dlg.ShowDialog();
								askPassphraseViewModel.AssociatedWindow = null;
								// DialogResult is nullable, and only an explicit false discards
								// the key and passphrase. True or null keeps the key with the
								// entered passphrase, which is kept unless the user asked to be
								// prompted each time.
								if (dlg.DialogResult == false)
								{
									this.KeyPath = null;
									this.Passphrase = null;
									_site.KeepPassphrase = false;
								}
								else
								{
									this.KeyPath = pkFilename;
                                    this.Passphrase = askPassphraseViewModel.Passphrase;
									_site.KeepPassphrase = !askPassphraseViewModel.AskEachTime;
								}
							}
							else
							{
								ds.ShowTaskDialog(Strings.siteEditor_invalidPrivateKeyTitle, Strings.messageBox_errorTitle, ex.Message, TaskDialogStandardButtons.Ok, TaskDialogStandardIcon.Warning, null, null);
							}
						}
					}
				}
			}
			// The KeyPath setter raises nothing, so KeyPath and HasSshKey are refreshed here after
			// every branch.
			OnPropertyChanged("KeyPath");
			OnPropertyChanged("HasSshKey");
		}

		/// <summary>
		/// Values are copied onto the source site, so SourceSite must have been set. A site without
		/// an identifier gets a new one, and port 0 falls back to the protocol default, with FTP
		/// choosing 21 or 990 by SSL mode as the Ssl setter does. The password is dropped when it
		/// is not kept.
		/// </summary>
		private void SaveSite()
		{
			bool flag = this._site.Identifier == Guid.Empty;
			if (flag)
			{
				this._site.Identifier = Guid.NewGuid();
			}
			bool flag2 = this._site.Port == 0;
			if (flag2)
			{
				this._site.Port = this.SelectedProtocol.DefaultPort;
				bool flag3 = this.SelectedProtocol.Equals(Protocol.Ftp);
				if (flag3)
				{
					bool flag4 = this._site.SslMode == SslMode.None || this._site.SslMode == SslMode.Explicit;
					if (flag4)
					{
						this.Port = 21;
					}
					else
					{
						this.Port = 990;
					}
				}
			}
			this._site.Protocol = this._selectedProtocol.Identifier;
			bool flag5 = !this._site.KeepPassword;
			if (flag5)
			{
				this._site.Password = null;
			}
			Site siteToSave = this._sourceSite;
			// A history entry is not edited in place: a new Site copied from it receives the
			// values, so the history keeps its own object.
			bool flag6 = this._sourceSite is HistorySite;
			if (flag6)
			{
				siteToSave = new Site(this._sourceSite);
			}
			siteToSave.EncryptedPassword = this._site.EncryptedPassword;
			siteToSave.Identifier = this._site.Identifier;
			siteToSave.KeepPassword = this._site.KeepPassword;
			siteToSave.LocalDir = this._site.LocalDir;
			siteToSave.Login = this._site.Login;
			siteToSave.Name = this._site.Name;
			siteToSave.Password = this._site.Password;
			siteToSave.Port = this._site.Port;
			siteToSave.Protocol = this._site.Protocol;
			siteToSave.RootDir = this._site.RootDir;
			siteToSave.SslMode = this._site.SslMode;
			siteToSave.UsePassiveMode = this._site.UsePassiveMode;
			siteToSave.KeepPassphrase = this._site.KeepPassphrase;
			siteToSave.EncryptedPassphrase = this._site.EncryptedPassphrase;
			siteToSave.Passphrase = this._site.Passphrase;
			siteToSave.KeyPath = this._site.KeyPath;

			// Azure sites store the protocol's default URL instead of the typed one.
			bool flag7 = this._selectedProtocol.Equals(Protocol.Azure);
			if (flag7)
			{
				siteToSave.Url = this.DefaultUrl;
			}
			else
			{
				siteToSave.Url = this._site.Url;
			}
			// Finds the group that now holds the site, keeping the last one if several do. When it
			// differs from the chosen group, the site is removed, the repository saved, the
			// removal announced, and the site added to the chosen group.
			Group currentGroup = null;
			foreach (GroupViewModel groupViewModel in this.AllGroups)
			{
				bool flag8 = groupViewModel.Group.Sites.Contains(siteToSave);
				if (flag8)
				{
					currentGroup = groupViewModel.Group;
				}
			}
			bool flag9 = currentGroup != this.SelectedGroup.Group;
			if (flag9)
			{
				bool flag10 = LocalRepository.Instance.RemoveSite(siteToSave);
				if (flag10)
				{
					LocalRepository.Instance.Save();
					Site olderSite = siteToSave;
					SiteRemovedMessage siteRemovedMessage = new SiteRemovedMessage(this, currentGroup, olderSite);
					MessageAggregator.Default.Publish<SiteRemovedMessage>(siteRemovedMessage);
				}
				LocalRepository.Instance.AddSite(siteToSave, this.SelectedGroup.Group);
			}
			// The repository is saved before the added message goes out. A bookmark sync is then
			// requested with the online-backup setting, the jump list is reloaded and the editor
			// is told editing finished.
			LocalRepository.Instance.Save();
			SiteAddedMessage msg = new SiteAddedMessage(this, siteToSave);
			MessageAggregator.Default.Publish<SiteAddedMessage>(msg);
			StartBookmarkSyncMessage msg2 = new StartBookmarkSyncMessage(Settings.Default.BackupBookmarksOnline);
			MessageAggregator.Default.Publish<StartBookmarkSyncMessage>(msg2);
			SiteJumpList.LoadFavoritesSitesToJumpList();
			EditFinishedMessage msg3 = new EditFinishedMessage(this, this.MasterViewModel);
			MessageAggregator.Default.Publish<EditFinishedMessage>(msg3);
			// The counter is posted on its own thread, which is never joined, so saving does not
			// wait for it.
			new Thread(delegate()
			{
				StatHat.Post.EzCounter("YOUR_STATHAT_KEY", "Steed - favourite saved", 1);
			}).Start();
		}

		private void Cancel()
		{
			EditCanceledMessage msg = new EditCanceledMessage(this, this.MasterViewModel);
			MessageAggregator.Default.Publish<EditCanceledMessage>(msg);
		}

		/// <summary>
		/// For Azure and S3, Login, Name and Url must be filled, and Password too unless the
		/// password is not kept; an empty Password with KeepPassword false still passes. Other
		/// protocols need only Name and Url.
		/// </summary>
		private bool CanSaveSite()
		{
			bool flag = false;
			bool flag2 = this._site != null;
			if (flag2)
			{
				bool flag3 = this._selectedProtocol.Equals(Protocol.Azure) || this._selectedProtocol.Equals(Protocol.S3);
				if (flag3)
				{
					flag = ((!string.IsNullOrEmpty(this._site.Login) && !string.IsNullOrEmpty(this._site.Name) && (!string.IsNullOrEmpty(this._site.Password) || (string.IsNullOrEmpty(this._site.Password) && !this._site.KeepPassword))) && !string.IsNullOrEmpty(this._site.Url));
				}
				else
				{
					flag = (!string.IsNullOrEmpty(this._site.Name) && !string.IsNullOrEmpty(this._site.Url));
				}
			}
			return flag;
		}
	}
}
