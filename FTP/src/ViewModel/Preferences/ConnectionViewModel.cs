/*
 * Backs the connection pane: proxy type, server, port and credentials, plus the keep-alive option,
 * all read from and written straight into the application settings. Choosing no proxy blanks the
 * proxy fields and refreshes which inputs are enabled. The port is exchanged with the view as
 * text, with -1 stored whenever the text is not a number.
 */
using SybeTra.Mvvm;
using System.Collections.Generic;
using FTP.Data;
using FTP.Properties;
using FTP.Resources.Local;

namespace FTP.ViewModel.Preferences
{
    public class ConnectionViewModel : PaneViewModel
    {
        #region Constants
        /// <summary>
        /// Stored port value meaning no usable port; the view shows it as an empty box.
        /// </summary>
        private const int InvalidProxyPort = -1;
        #endregion

        #region Construction
        public ConnectionViewModel()
            : base()
        {
            Name = Strings.options_connectionTitle;
            Information = Strings.options_connectionInfo;

            NormalIcon = "/Steed;component/Resources/Images/elt_preferences_connection.png";
            SelectedIcon = "/Steed;component/Resources/Images/elt_preferences_connection_over.png";

            // The drop-down offers every ProxyType value, including None.
            var types = System.Enum.GetValues(typeof(ProxyType));
            Proxies = new List<ProxyType>(types.Length);
            foreach (ProxyType type in types)
            {
                Proxies.Add(type);
            }
        }
        #endregion

        #region Properties
        public List<ProxyType> Proxies { get; set; }

        public ProxyType SelectedType
        {
            get { return Settings.Default.ProxyServerType; }
            set
            {
                Settings.Default.ProxyServerType = value;

                // Choosing None resets the four proxy fields through their own setters, so each
                // raises its own notification.
                if (value == ProxyType.None)
                {
                    ResetProxy();
                }

                // Both flags are computed from SelectedType, so they must be re-read after every
                // change.
                OnPropertyChanged("PasswordEnabled");
                OnPropertyChanged("FieldEnabled");
            }
        }

        public string ProxyServer
        {
            get { return Settings.Default.ProxyServer; }
            set
            {
                Settings.Default.ProxyServer = value;

                OnPropertyChanged("ProxyServer");
            }
        }

        public string ProxyPort
        {
            get
            {
                if (Settings.Default.ProxyPort == InvalidProxyPort)
                {
                    return string.Empty;
                }

                return Settings.Default.ProxyPort.ToString();
            }
            set
            {
                int port;
                // For example, "8080" stores 8080, while "" or "80a" stores -1, which the getter
                // turns back into an empty string.
                if (int.TryParse(value, out port))
                {
                    Settings.Default.ProxyPort = port;
                }
                else
                {
                    Settings.Default.ProxyPort = InvalidProxyPort;
                }

                OnPropertyChanged("ProxyPort");
            }
        }

        public string ProxyUsername
        {
            get { return Settings.Default.ProxyUsername; }
            set
            {
                Settings.Default.ProxyUsername = value;

                OnPropertyChanged("ProxyUsername");
            }
        }

        public string ProxyPassword
        {
            get { return Settings.Default.ProxyPassword; }
            set
            {
                Settings.Default.ProxyPassword = value;

                OnPropertyChanged("ProxyPassword");
            }
        }

        public bool PasswordEnabled
        {
            // Only SOCKS5 enables the password field, while FieldEnabled enables the other fields
            // for any type but None.
            get { return SelectedType == ProxyType.Socks5; }
        }

        public bool FieldEnabled
        {
            get { return SelectedType != ProxyType.None; }
        }

        public bool SendKeepAlive
        {
            get { return Settings.Default.SendKeepAlive; }
            set
            {
                Settings.Default.SendKeepAlive = value;

                // Unlike the proxy fields, this setting is also announced to the rest of the
                // application through a preference message.
                OnPreferenceChanged("SendKeepAlive");
                OnPropertyChanged("SendKeepAlive");
            }
        }
        #endregion

        private void ResetProxy()
        {
            ProxyServer = string.Empty;
            ProxyPort = string.Empty;
            ProxyUsername = string.Empty;
            ProxyPassword = string.Empty;
        }
    }
}
