namespace FTP.Properties
{


    /// <summary>
    /// The user's settings, kept by LocalSettingsProvider in the file at Tools.SettingsPath.
    /// </summary>
    [global::System.Configuration.SettingsProvider(typeof(global::FTP.Configuration.LocalSettingsProvider))]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool BackupBookmarksOnline
        {
            get
            {
                return ((bool)(this["BackupBookmarksOnline"]));
            }
            set
            {
                this["BackupBookmarksOnline"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckForUpdate
        {
            get
            {
                return ((bool)(this["CheckForUpdate"]));
            }
            set
            {
                this["CheckForUpdate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DeletePermanently
        {
            get
            {
                return ((bool)(this["DeletePermanently"]));
            }
            set
            {
                this["DeletePermanently"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DidRunOnce
        {
            get
            {
                return ((bool)(this["DidRunOnce"]));
            }
            set
            {
                this["DidRunOnce"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HasBeenLaunchBefore
        {
            get
            {
                return ((bool)(this["HasBeenLaunchBefore"]));
            }
            set
            {
                this["HasBeenLaunchBefore"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SendKeepAlive
        {
            get
            {
                return ((bool)(this["SendKeepAlive"]));
            }
            set
            {
                this["SendKeepAlive"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowNotifications
        {
            get
            {
                return ((bool)(this["ShowNotifications"]));
            }
            set
            {
                this["ShowNotifications"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SiteManagerListVisible
        {
            get
            {
                return ((bool)(this["SiteManagerListVisible"]));
            }
            set
            {
                this["SiteManagerListVisible"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TransferOnDoubleClick
        {
            get
            {
                return ((bool)(this["TransferOnDoubleClick"]));
            }
            set
            {
                this["TransferOnDoubleClick"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UsePassiveMode
        {
            get
            {
                return ((bool)(this["UsePassiveMode"]));
            }
            set
            {
                this["UsePassiveMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ViewHiddenFiles
        {
            get
            {
                return ((bool)(this["ViewHiddenFiles"]));
            }
            set
            {
                this["ViewHiddenFiles"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BackupBookmarksUserToken
        {
            get
            {
                return ((string)(this["BackupBookmarksUserToken"]));
            }
            set
            {
                this["BackupBookmarksUserToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BackupBookmarksUserSecret
        {
            get
            {
                return ((string)(this["BackupBookmarksUserSecret"]));
            }
            set
            {
                this["BackupBookmarksUserSecret"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BackupServiceIdentifier
        {
            get
            {
                return ((string)(this["BackupServiceIdentifier"]));
            }
            set
            {
                this["BackupServiceIdentifier"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CloudHeaders
        {
            get
            {
                return ((string)(this["CloudHeaders"]));
            }
            set
            {
                this["CloudHeaders"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Information
        {
            get
            {
                return ((string)(this["Information"]));
            }
            set
            {
                this["Information"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LicenseKey
        {
            get
            {
                return ((string)(this["LicenseKey"]));
            }
            set
            {
                this["LicenseKey"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyServer
        {
            get
            {
                return ((string)(this["ProxyServer"]));
            }
            set
            {
                this["ProxyServer"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyUsername
        {
            get
            {
                return ((string)(this["ProxyUsername"]));
            }
            set
            {
                this["ProxyUsername"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyPassword
        {
            get
            {
                return ((string)(this["ProxyPassword"]));
            }
            set
            {
                this["ProxyPassword"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SkipThisVersion
        {
            get
            {
                return ((string)(this["SkipThisVersion"]));
            }
            set
            {
                this["SkipThisVersion"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://updates.example/steed/appcast.xml")]
        public string UpdateFeedUrl
        {
            get
            {
                return ((string)(this["UpdateFeedUrl"]));
            }
            set
            {
                this["UpdateFeedUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DownloadBandwidthLimit
        {
            get
            {
                return ((int)(this["DownloadBandwidthLimit"]));
            }
            set
            {
                this["DownloadBandwidthLimit"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int UploadBandwidthLimit
        {
            get
            {
                return ((int)(this["UploadBandwidthLimit"]));
            }
            set
            {
                this["UploadBandwidthLimit"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int OAuthVersion
        {
            get
            {
                return ((int)(this["OAuthVersion"]));
            }
            set
            {
                this["OAuthVersion"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        public int ProxyPort
        {
            get
            {
                return ((int)(this["ProxyPort"]));
            }
            set
            {
                this["ProxyPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return ((global::System.Globalization.CultureInfo)(this["Culture"]));
            }
            set
            {
                this["Culture"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid DefaultBookmarkGroup
        {
            get
            {
                return ((global::System.Guid)(this["DefaultBookmarkGroup"]));
            }
            set
            {
                this["DefaultBookmarkGroup"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.DateTime LastCheckTime
        {
            get
            {
                return ((global::System.DateTime)(this["LastCheckTime"]));
            }
            set
            {
                this["LastCheckTime"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ask")]
        public global::FTP.ViewModel.Preferences.ConflictAutomaticAction OnDownloadConflict
        {
            get
            {
                return ((global::FTP.ViewModel.Preferences.ConflictAutomaticAction)(this["OnDownloadConflict"]));
            }
            set
            {
                this["OnDownloadConflict"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Ask")]
        public global::FTP.ViewModel.Preferences.ConflictAutomaticAction OnUploadConflict
        {
            get
            {
                return ((global::FTP.ViewModel.Preferences.ConflictAutomaticAction)(this["OnUploadConflict"]));
            }
            set
            {
                this["OnUploadConflict"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::FTP.Data.ProxyType ProxyServerType
        {
            get
            {
                return ((global::FTP.Data.ProxyType)(this["ProxyServerType"]));
            }
            set
            {
                this["ProxyServerType"] = value;
            }
        }
    }
}
