/*
 * Wraps one Site for the site manager list. Most properties read and write straight through to the
 * Site and notify only on real changes. Setting Protocol also re-raises SiteImage, which is
 * derived from the protocol name. EditSite needs the master view model to be a
 * SiteManagerViewModel; it copies the master's selected protocol and group into the edit view
 * model, then publishes an EditSiteMessage. DeleteSite asks for confirmation in a task dialog
 * whose text depends on the protocol. On Yes, it removes and saves the site, reloads the jump list
 * and publishes removal and bookmark-sync messages.
 */
using System;
using System.Linq;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.Data;
using FTP.Managers;
using FTP.Messages;
using FTP.Resources.Local;
using FTP.Shared;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace FTP.ViewModel.SiteManager
{
  public class SiteViewModel : ViewModelBase
  {
    private readonly Site _site;
    private RelayCommand _editSiteCommand;
    private RelayCommand _deleteSiteCommand;
    private bool _isConnecting;

    public SiteViewModel(Site site, ViewModelBase masterViewModel)
    {
      // Rejected up front because every property below dereferences _site.
      if (site == null)
        throw new ArgumentNullException("site");

      _site = site;
      MasterViewModel = masterViewModel;
      _isConnecting = false;
      EditSiteCommand = new RelayCommand(() => EditSite(), () => true);
      DeleteSiteCommand = new RelayCommand(() => DeleteSite(), () => true);
    }

    public Site Site
    {
      get { return _site; }
    }

    public bool IsHistory
    {
      // History entries are the HistorySite subtype of Site, so a type test is enough to tell them
      // apart.
      get { return _site is HistorySite; }
    }

    public string ToolTip
    {
      get
      {
        // An unnamed site gets a generic tooltip instead of a format string filled with null or
        // empty text.
        if (string.IsNullOrEmpty(Name))
          return Strings.toolTip_connectToNoName;
        return string.Format(Strings.toolTip_connectTo, Name);
      }
    }

    public bool IsConnecting
    {
      get { return _isConnecting; }
      set
      {
        if (value == _isConnecting)
          return;
        _isConnecting = value;
        OnPropertyChanged("IsConnecting");
      }
    }

    public string Name
    {
      get { return _site.Name; }
      set
      {
        if (value == _site.Name)
          return;
        _site.Name = value;
        OnPropertyChanged("Name");
      }
    }

    public string Url
    {
      get { return _site.Url; }
      set
      {
        if (value == _site.Url)
          return;
        _site.Url = value;
        OnPropertyChanged("Url");
      }
    }

    public string Login
    {
      get { return _site.Login; }
      set
      {
        if (value == _site.Login)
          return;
        _site.Login = value;
        OnPropertyChanged("Login");
      }
    }

    public string Password
    {
      get { return _site.Password; }
      set
      {
        if (value == _site.Password)
          return;
        _site.Password = value;
        OnPropertyChanged("Password");
      }
    }

    public int Port
    {
      get { return _site.Port; }
      set
      {
        if (value == _site.Port)
          return;
        _site.Port = value;
        OnPropertyChanged("Port");
      }
    }

    public string RootDir
    {
      get { return _site.RootDir; }
      set
      {
        if (value == _site.RootDir)
          return;
        _site.RootDir = value;
        OnPropertyChanged("RootDir");
      }
    }

    public string LocalDir
    {
      get { return _site.LocalDir; }
      set
      {
        if (value == _site.LocalDir)
          return;
        _site.LocalDir = value;
        OnPropertyChanged("LocalDir");
      }
    }

    public string Protocol
    {
      get { return _site.Protocol; }
      set
      {
        if (value == _site.Protocol)
          return;
        _site.Protocol = value;
        OnPropertyChanged("Protocol");
        // SiteImage has no setter and is computed from the protocol, so it must be re-raised
        // whenever Protocol changes.
        OnPropertyChanged("SiteImage");
      }
    }

    public Guid Identifier
    {
      get { return _site.Identifier; }
      set
      {
        if (value == _site.Identifier)
          return;
        _site.Identifier = value;
        OnPropertyChanged("Identifier");
      }
    }
    
    public string SiteImage
    {
      // The protocol is looked up again on every read.
      get { return ProtocolFactory.ForName(_site.Protocol).BigImage; }
    }

    public RelayCommand EditSiteCommand
    {
      get { return _editSiteCommand; }
      set
      {
        if (_editSiteCommand == value)
          return;
        _editSiteCommand = value;
        OnPropertyChanged("EditSiteCommand");
      }
    }

    public RelayCommand DeleteSiteCommand
    {
      get { return _deleteSiteCommand; }
      set
      {
        if (_deleteSiteCommand == value)
          return;
        _deleteSiteCommand = value;
        OnPropertyChanged("DeleteSiteCommand");
      }
    }

    public void EditSite()
    {
      // The as cast gives null for any other master type, and the lines below would then throw.
      var master = MasterViewModel as SiteManagerViewModel;
      
      ProtocolViewModel selectedProtocol = master.Protocols.ElementAt(master.SelectedProtocolIndex);
      // Both indexes come from the master's current selection and must be in range for Protocols
      // and AllGroups, or the indexers throw.
      master.EditSite.SelectedProtocol = master.Protocols[master.SelectedProtocolIndex].Protocol;
      master.EditSite.SelectedGroup = master.AllGroups[master.SelectedIndex];

      var message = new EditSiteMessage(this, MasterViewModel, _site);
      MessageAggregator.Default.Publish(message);
    }

    public void DeleteSite()
    {
      DialogService ds = new DialogService();

      string uie = string.Empty;
      // Sites are matched by protocol identifier string. Azure and S3 confirmations name the
      // account login rather than a URL.
      if (_site.Protocol.Equals(FTP.Data.Protocol.Azure.Identifier))
      {
        uie = string.Format(Strings.messageBox_deleteConnectionAzureText, FTP.Data.Protocol.Azure.DisplayName, _site.Login);
      }
      else if (_site.Protocol.Equals(FTP.Data.Protocol.S3.Identifier))
      {
        uie = string.Format(Strings.messageBox_deleteConnectionS3Text, FTP.Data.Protocol.S3.DisplayName, _site.Login);
      }
      else
      {
        string p = string.Empty;
        // Any protocol other than Ftp is labelled Sftp; for example, an identifier matching
        // neither Ftp nor Sftp still shows the Sftp display name.
        if (_site.Protocol.Equals(FTP.Data.Protocol.Ftp.Identifier))
          p = FTP.Data.Protocol.Ftp.DisplayName;
        else
          p = FTP.Data.Protocol.Sftp.DisplayName;
       
        uie = string.Format(Strings.messageBox_deleteConnectionText, p, _site.Url, _site.Login);
      }

      ds.ShowTaskDialog(
        Strings.messageBox_deleteConnectionInstruction,
        Strings.messageBox_deleteConnectionTitle,
        uie,
        TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No,
        TaskDialogStandardIcon.Warning,
        (TaskDialogResult res) =>
        {
          if (res == TaskDialogResult.Yes)
          {
            // The group is read before RemoveSite, so the removal message can still name it.
            Group group = LocalRepository.Instance.GetGroup(_site);
            // When removal returns false, nothing is saved and no message is published.
            if (LocalRepository.Instance.RemoveSite(_site))
            {
              LocalRepository.Instance.Save();
              SiteJumpList.LoadFavoritesSitesToJumpList();

              var message = new SiteRemovedMessage(this, group, _site);
              MessageAggregator.Default.Publish(message);

              // The sync message carries the current BackupBookmarksOnline setting as it reads at
              // delete time.
              var bookmarkSyncEvent = new StartBookmarkSyncMessage(Properties.Settings.Default.BackupBookmarksOnline);
              MessageAggregator.Default.Publish(bookmarkSyncEvent);
            }
          }
        }, null);
    }

    /// <summary>
    /// The commands are cleared through their setters, so bindings are notified and let go of them.
    /// </summary>
    protected override void OnDispose()
    {
      EditSiteCommand = null;
      DeleteSiteCommand = null;
    }
  }
}
