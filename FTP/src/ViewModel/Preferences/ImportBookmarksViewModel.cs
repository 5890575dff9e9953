namespace FTP.ViewModel.Preferences
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Input;
    using System.Xml;
    using FTP.Controls;
    using FTP.Managers;
    using FTP.Resources.Local;
    using SybeTra.Mvvm.Commands;

    /// <summary>
    /// Finds the sites saved by another FTP client of this computer (FileZilla's site manager)
    /// and imports them into a bookmark group of their own.
    /// </summary>
    public class ImportBookmarksViewModel : ViewModelBase
    {
        private List<Site> _sites = new List<Site>();

        public ImportBookmarksViewModel()
        {
            Applications = new List<string>();
            ImportCommand = new RelayCommand(Import, () => NumberOfBookmarks > 0 && !HasImportedBookmarks);
            CloseCommand = new RelayCommand(() => { CloseWindow = true; OnPropertyChanged("CloseWindow"); }, () => true);
        }

        public static string FileZillaSites = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FileZilla", "sitemanager.xml");

        public DpiAwareWindow AssociatedWindow { get; set; }

        /// <summary>
        /// The applications whose sites were found.
        /// </summary>
        public List<string> Applications { get; private set; }

        public int NumberOfBookmarks
        {
            get { return _sites.Count; }
        }

        public bool HasImportedBookmarks { get; private set; }

        public string Information
        {
            get
            {
                if (HasImportedBookmarks)
                    return Strings.bookmarksImporter_doneProcessing;
                return NumberOfBookmarks > 0 ? string.Format(Strings.bookmarksImporter_nbBookmarks, NumberOfBookmarks) : Strings.bookmarksImporter_nothingToImport;
            }
        }

        public bool? CloseWindow { get; set; }

        public ICommand ImportCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Looks for the sites to import.
        /// </summary>
        public void Start()
        {
            HasImportedBookmarks = false;
            CloseWindow = null;
            _sites = ReadFileZillaSites(FileZillaSites);
            Applications = _sites.Count > 0 ? new List<string> { "FileZilla" } : new List<string>();
            OnPropertyChanged("Applications");
            OnPropertyChanged("Information");
        }

        private void Import()
        {
            var group = new Group("FileZilla");
            LocalRepository.Instance.AddGroup(group);
            foreach (var site in _sites)
            {
                LocalRepository.Instance.AddSite(site, group);
            }
            LocalRepository.Instance.Save();
            HasImportedBookmarks = true;
            OnPropertyChanged("Information");
        }

        /// <summary>
        /// The servers of a FileZilla site manager file: protocol 1 is SFTP, the others FTP;
        /// FTPS is asked for by the encryption setting.
        /// </summary>
        public static List<Site> ReadFileZillaSites(string path)
        {
            var sites = new List<Site>();
            if (!File.Exists(path))
                return sites;
            var document = new XmlDocument { XmlResolver = null };
            try
            {
                document.Load(path);
            }
            catch (XmlException)
            {
                return sites;
            }
            foreach (XmlNode server in document.SelectNodes("//Server"))
            {
                Func<string, string> value = name => server.SelectSingleNode(name) == null ? null : server.SelectSingleNode(name).InnerText;
                int port;
                string password = value("Pass");
                var passNode = server.SelectSingleNode("Pass") as XmlElement;
                if (password != null && passNode.GetAttribute("encoding") == "base64")
                    password = Encoding.UTF8.GetString(Convert.FromBase64String(password));
                bool sftp = value("Protocol") == "1";
                var site = new Site(value("Name") ?? value("Host"), value("Host"), int.TryParse(value("Port"), out port) ? port : (sftp ? 22 : value("Protocol") == "3" ? 990 : 21), value("User"), password ?? string.Empty, null, value("LocalDir"))
                {
                    Protocol = sftp ? "sftp" : "ftp",
                    SslMode = value("Protocol") == "3" ? SslMode.Implicit : value("Protocol") == "4" ? SslMode.Explicit : SslMode.None,
                    KeepPassword = password != null
                };
                sites.Add(site);
            }
            return sites;
        }
    }
}
