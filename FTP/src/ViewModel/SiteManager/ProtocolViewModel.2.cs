using System;
using System.Linq;
using System.Text.RegularExpressions;
using SybeTra.Mvvm;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;
using FTP.Data;
using FTP.Managers;
using FTP.Messages;

namespace FTP.ViewModel.SiteManager {
  public class ProtocolViewModel : ViewModelBase {
    #region fields

    private Protocol     _protocol;
    private Site         _site;
    private RelayCommand _editSiteCommand;
    private RelayCommand _connectSiteCommand;

    #endregion

    public ProtocolViewModel(Protocol protocol, ViewModelBase masterViewModel) {
      this.MasterViewModel = masterViewModel;

      if(protocol == null) {
        throw new ArgumentNullException("protocol");
      }

      _protocol = protocol;
      _site = new Site() {
        KeepPassword     = true,
        Protocol         = _protocol.Identifier,
        UsePassiveMode   = true,
        Port               = _protocol.DefaultPort,
      };

      this.EditSiteCommand = new RelayCommand(() => {
        this.EditSite();
      }, () => {
        return true;
      });

      this.ConnectSiteCommand = new RelayCommand(() => {
        this.ConnectSite();
      }, () => {
        return this.CanConnectSite();
      });

      MessageAggregator.Default.Subscribe<SiteAddedMessage>(this, this.OnSiteAdded);
    }

    public ProtocolViewModel(Protocol protocol) : this(protocol, null) {}

    #region properties

    public Protocol Protocol { get { return _protocol; } }

    public string Image { get { return _protocol.Image; } }

    public string Name { get { return _protocol.DisplayName; } }

    public string DefaultPort { get { return _protocol.DefaultPort.ToString(); } }

    public string DefaultText { get { return String.Format(Resources.Local.Strings.newSite_newConnection, _protocol.DisplayName); } }

    public string DefaultUrl { get { return _protocol.DefaultUrl; } }

    public string Url {
      get {
        if(_protocol.Equals(Protocol.Azure) || _protocol.Equals(Protocol.S3)) {
          return this.DefaultUrl;
        }
        return _site.Url;
      }
      set {
        
        if(value == _site.Url) {
          return;
        }
        
        _site.Url = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("Url");
#endif
      }
    }

    public string Login {
      get {
        return _site.Login;
      }
      set {
        if(value == _site.Login) {
          return;
        }

        _site.Login = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("Login");
#endif
      }
    }

    public string Password {
      get {
        return _site.Password;
      }
      set {
        if(value == _site.Password) {
          return;
        }

        _site.Password = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("Password");
#endif
      }
    }

    public Int32 Port {
      get {
        return _site.Port;
      }
      set {
        if(value == _site.Port) {
          return;
        }

        _site.Port = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("Port");
#endif
      }
    }

    #endregion

    #region commands

    public RelayCommand EditSiteCommand {
      get {
        return _editSiteCommand;
      }
      set {
        if(_editSiteCommand == value) {
          return;
        }

        _editSiteCommand = value;

#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("EditSiteCommand");
#endif
      }
    }

    public RelayCommand ConnectSiteCommand {
      get {
        return _connectSiteCommand;
      }
      set {
        if(_connectSiteCommand == value) {
          return;
        }

        _connectSiteCommand = value;
#if WINSTORE
        this.OnPropertyChanged("");
#else
        this.OnPropertyChanged("ConnectSiteCommand");
#endif
      }
    }

    #endregion

    #region methods

    public bool CanPasteUrl(string text) {      
      var urlMatch = new Regex(Protocol.UrlFormat);
      var match    = urlMatch.Match(text);

      if(match.Length == text.Length) {
        _site.SslMode = SslMode.None;
        this.Url = match.Groups["domain"].Value;
        this.Login = match.Groups["login"].Value;
        this.Password = match.Groups["pwd"].Value;
        if(!string.IsNullOrEmpty(match.Groups["port"].Value)) {
          this.Port = Convert.ToInt32(match.Groups["port"].Value);
        }
        else {
          this.Port = Protocol.DefaultPort;
        }

        if(match.Groups["scheme"].Value == _protocol.SecureScheme) {
          _site.SslMode = SslMode.Implicit;
          if(string.IsNullOrEmpty(match.Groups["port"].Value)) {
            this.Port = 990;
          }
        }
        return true;
      }
      else{
        this.Url = String.Empty;
        this.Login = String.Empty;
        this.Password = String.Empty;
        this.Port = 0;
        _site.SslMode = SslMode.None;
        return false;
      }
    }

    protected override void OnDispose() {
      this.ConnectSiteCommand = null;
      this.EditSiteCommand    = null;

      MessageAggregator.Default.Unsubscribe(this);
    }

    private void OnSiteAdded(SiteAddedMessage m) {
      this.CleanSite();
    }

    private void CleanSite() {
      _site.Identifier = Guid.Empty;
      _site.LocalDir   = null;
      _site.Login      = null;
      _site.Name       = null;
      _site.Password   = null;
      _site.Port       = _protocol.DefaultPort;
      _site.Protocol   = _protocol.Identifier;
      _site.RootDir    = null;
      _site.Url        = null;
      _site.SslMode    = SslMode.None;

#if WINSTORE
        this.OnPropertyChanged("");
#else
      this.OnPropertyChanged("Url");
      this.OnPropertyChanged("Login");
      this.OnPropertyChanged("Password");
      this.OnPropertyChanged("Port");
#endif
    }

    private void EditSite() {
      if(_protocol.Equals(Protocol.Azure) || _protocol.Equals(Protocol.S3)) {
        _site.Url = _protocol.DefaultUrl;
      }

      Site site = _site.ShallowCopy();

      var siteManagerMasterVm = (this.MasterViewModel as SiteManagerViewModel);
      var protocolVm = siteManagerMasterVm.Protocols.ElementAt(siteManagerMasterVm.SelectedProtocolIndex);

      siteManagerMasterVm.EditSite.SelectedProtocol = siteManagerMasterVm.Protocols.ElementAt(siteManagerMasterVm.SelectedProtocolIndex).Protocol;
      siteManagerMasterVm.EditSite.SelectedGroup    = siteManagerMasterVm.AllGroups.ElementAt(siteManagerMasterVm.SelectedIndex);

      var message = new EditSiteMessage(this, this.MasterViewModel, site);
      MessageAggregator.Default.Publish(message);
    }

    private void ConnectSite() {
      if(_site.Port == 0) {
        _site.Port = _protocol.DefaultPort;
      }

      if(_protocol.Equals(Protocol.Azure) || _protocol.Equals(Protocol.S3)) {
        _site.Url = _protocol.DefaultUrl;
      }

      Site site    = _site.ShallowCopy();
      var  message = new ConnectSiteMessage(this, this.MasterViewModel, site);
      MessageAggregator.Default.Publish(message);
    }

    private bool CanConnectSite() {
      if(_protocol.Equals(Protocol.Azure) || _protocol.Equals(Protocol.S3)) {
        return !string.IsNullOrEmpty(this.Login) && !string.IsNullOrEmpty(this.Password);
      }

      return !string.IsNullOrEmpty(this.Url);
    }

    #endregion
  }
}
