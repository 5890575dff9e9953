/*
 * Represents one connection protocol in the site manager and keeps a scratch Site filled with that
 * protocol's defaults, which the quick-connect fields bind to through Url, Login, Password and
 * Port. CanPasteUrl can parse a pasted address into those fields. ConnectSiteCommand and
 * EditSiteCommand publish a ShallowCopy of the scratch site in a ConnectSiteMessage or an
 * EditSiteMessage, and any SiteAddedMessage resets the scratch site to its defaults. Azure and S3
 * get special handling both for the URL and for what is required before connecting.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using FTP.Data;
using FTP.Managers;
using FTP.Messages;
using SybeTra.Mvvm.Commands;
using SybeTra.Mvvm.Messenger;

namespace FTP.ViewModel.SiteManager
{
    public class ProtocolViewModel : ViewModelBase
    {
        private readonly Protocol _protocol;

        /// <summary>
        /// Scratch site edited through the bound properties; it is reused and reset rather than
        /// replaced.
        /// </summary>
        private Site _site;

        private RelayCommand _editSiteCommand;
        private RelayCommand _connectSiteCommand;

        #region Constructors

        public ProtocolViewModel(Protocol protocol, ViewModelBase masterViewModel)
        {
            MasterViewModel = masterViewModel;

            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            _protocol = protocol;

            _site = new Site();
            _site.KeepPassword = true;
            _site.Protocol = _protocol.Identifier;
            _site.UsePassiveMode = true;
            _site.Port = _protocol.DefaultPort;

            // S3 starts with the protocol's default URL filled in; other protocols start with no
            // URL.
            if (_protocol.Equals(Protocol.S3))
            {
                _site.Url = DefaultUrl;
            }
            
            // Editing needs the site manager that opens the edit screen.
            EditSiteCommand = new RelayCommand(() => EditSite(), () => MasterViewModel is SiteManagerViewModel);
            // Re-evaluated through CanConnectSite, so the connect button follows what has been
            // typed.
            ConnectSiteCommand = new RelayCommand(() => ConnectSite(), () => CanConnectSite());

            MessageAggregator.Default.Subscribe<SiteAddedMessage>(this, OnSiteAdded);
        }

        public ProtocolViewModel(Protocol protocol) : this(protocol, null)
        {
        }

        #endregion

        #region Public properties

        public Protocol Protocol { get { return _protocol; } }

        public string Image { get { return _protocol.Image; } }

        public string Name { get { return _protocol.DisplayName; } }

        public string DefaultPort
        {
            get { return _protocol.DefaultPort.ToString(); }
        }

        public string DefaultText
        {
            get { return String.Format(Resources.Local.Strings.newSite_newConnection, _protocol.DisplayName); }
        }
      
        public string DefaultUrl
        {
            get { return _protocol.DefaultUrl; }
        }

        public string Url
        {
            get
            {
                // Azure always reports the protocol's default URL, whatever _site.Url holds; the
                // setter still writes _site.Url.
                if (_protocol.Equals(Protocol.Azure))
                {
                    return DefaultUrl;
                }
                else
                {
                    return _site.Url;
                }
            }
            set
            {
                if (value == _site.Url) { return; }
                _site.Url = value;
                OnPropertyChanged("Url");
            }
        }
        public string Login
        {
            get
            {
                return _site.Login;
            }
            set
            {
                if (value == _site.Login)
                {
                    return;
                }
                _site.Login = value;
                OnPropertyChanged("Login");
            }
        }
        public string Password
        {
            get
            {
                return _site.Password;
            }
            set
            {
                if (value == _site.Password)
                {
                    return;
                }
                _site.Password = value;
                OnPropertyChanged("Password");
            }
        }

        public int Port
        {
            get
            {
                return _site.Port;
            }
            set
            {
                if (value == _site.Port)
                {
                    return;
                }
                _site.Port = value;
                OnPropertyChanged("Port");
            }
        }
        public RelayCommand EditSiteCommand
        {
            get
            {
                return _editSiteCommand;
            }
            set
            {
                if (_editSiteCommand == value)
                {
                    return;
                }
                _editSiteCommand = value;
                OnPropertyChanged("EditSiteCommand");
            }
        }

        public RelayCommand ConnectSiteCommand
        {
            get
            {
                return _connectSiteCommand;
            }
            set
            {
                if (_connectSiteCommand == value)
                {
                    return;
                }
                _connectSiteCommand = value;
                OnPropertyChanged("ConnectSiteCommand");
            }
        }

        #endregion

        #region Generic methods

        /// <summary>
        /// Returns true and fills the fields when the Protocol.UrlFormat match is as long as the
        /// whole text, reading the named groups domain, login, pwd, port and scheme. For example,
        /// with no port group, Port becomes the protocol's default. Text that the pattern does not
        /// fully cover clears all fields, sets Port to 0 and returns false.
        /// </summary>
        public bool CanPasteUrl(string text)
        {
            Regex pattern = new Regex(Protocol.UrlFormat);
            Match m = pattern.Match(text);
            if (m.Length == text.Length)
            {
                // SSL is reset first so that an earlier paste's implicit mode does not carry over.
                _site.SslMode = SslMode.None;
                Url = m.Groups["domain"].Value;
                Login = m.Groups["login"].Value;
                Password = m.Groups["pwd"].Value;
                if (!String.IsNullOrEmpty(m.Groups["port"].Value))
                {
                    Port = Convert.ToInt32(m.Groups["port"].Value);
                }
                else
                {
                    Port = Protocol.DefaultPort;
                }
                // A secure scheme of its own (ftps) switches to implicit SSL, which goes with port
                // 990. An explicit port still wins over the fallback port set here.
                if (m.Groups["scheme"].Value == _protocol.SecureScheme && _protocol.SecureScheme != _protocol.Scheme)
                {
                    _site.SslMode = SslMode.Implicit;
                    if (String.IsNullOrEmpty(m.Groups["port"].Value))
                    {
                        Port = 990;
                    }
                }
                return true;
            }
            // ConnectSite later replaces the Port of 0 set here with the protocol's default port.
            Url = String.Empty;
            Login = String.Empty;
            Password = String.Empty;
            Port = 0;
            _site.SslMode = SslMode.None;
            return false;
        }

        protected override void OnDispose()
        {
            ConnectSiteCommand = null;
            EditSiteCommand = null;

            MessageAggregator.Default.Unsubscribe(this); 
        }

        /// <summary>
        /// Runs for every SiteAddedMessage, whichever view model sent it.
        /// </summary>
        private void OnSiteAdded(SiteAddedMessage m)
        {
            //Clean the site once added
            CleanSite();
        }

        /// <summary>
        /// Restores the defaults the constructor sets, except that KeepPassword and UsePassiveMode
        /// are left as they are. It then raises the four bound properties so the fields clear.
        /// </summary>
        private void CleanSite()
        {
            _site.Identifier = Guid.Empty;
            _site.LocalDir = null;
            _site.Login = null;
            _site.Name = null;
            _site.Password = null;
            _site.Port = _protocol.DefaultPort;
            _site.Protocol = _protocol.Identifier;
            _site.RootDir = null;
            _site.Url = _protocol.Equals(Protocol.S3) ? DefaultUrl : null;
            _site.SslMode = SslMode.None;

            OnPropertyChanged("Url");
            OnPropertyChanged("Login");
            OnPropertyChanged("Password");
            OnPropertyChanged("Port");
        }

        private void EditSite()
        {
            // Azure's stored URL is set to the default before copying, matching what the Url
            // getter already shows.
            if (_protocol.Equals(Protocol.Azure))
            {
                _site.Url = _protocol.DefaultUrl;
            }

            // The edit screen receives a copy of the site, together with the protocol and group
            // selected in the site manager by index.
            Site site = _site.ShallowCopy();
            SiteManagerViewModel viewModel = MasterViewModel as SiteManagerViewModel;
            ProtocolViewModel protocol = viewModel.Protocols.ElementAt(viewModel.SelectedProtocolIndex);
            viewModel.EditSite.SelectedProtocol = viewModel.Protocols[viewModel.SelectedProtocolIndex].Protocol;
            viewModel.EditSite.SelectedGroup = viewModel.AllGroups[viewModel.SelectedIndex];
            EditSiteMessage message = new EditSiteMessage(this, MasterViewModel, site);
            MessageAggregator.Default.Publish(message);
        }

        private void ConnectSite()
        {
            // A port of 0, such as one left by a failed paste, falls back to the protocol's
            // default port.
            if (_site.Port == 0)
            {
                _site.Port = _protocol.DefaultPort;
            }
            if (_protocol.Equals(Protocol.Azure))
            {
                _site.Url = _protocol.DefaultUrl;
            }

            Site site = _site.ShallowCopy();
            ConnectSiteMessage message = new ConnectSiteMessage(this, MasterViewModel, site);
            MessageAggregator.Default.Publish(message);
        }

        private bool CanConnectSite()
        {
            // Azure and S3 need both Login and Password to connect, and their URL is not checked.
            // Every other protocol needs only a non-empty Url.
            if (_protocol.Equals(Protocol.Azure) || _protocol.Equals(Protocol.S3))
            {
                return (!String.IsNullOrEmpty(Login) && !String.IsNullOrEmpty(Password));
            }
            return (!String.IsNullOrEmpty(Url));
        }

        #endregion
    }
}
