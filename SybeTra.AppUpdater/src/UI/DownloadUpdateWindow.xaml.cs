/*
 * Downloads an update installer into a temporary folder, checks its DSA signature, and then lets
 * the user install and relaunch. ShowDialog starts an asynchronous WebClient download before
 * opening the modal window. Progress events drive the progress bar, and the completion handler
 * checks the file against an embedded public key. The install button stays visible only after a
 * successful check. Clicking it writes a batch file that runs the installer and restarts the
 * current command line, then ends this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Security.Cryptography;
using SybeTra.AppUpdater.AppCast;
using SybeTra.AppUpdater.Properties;

namespace SybeTra.AppUpdater.UI
{
    /// <summary>
    /// Interaction logic for DownloadInstall.xaml
    /// </summary>
    public partial class DownloadInstall
    {
        #region Ctor
        public DownloadInstall()
        {
            InitializeComponent();
        }

        public DownloadInstall(Item lastVersion,string applicationName,ImageSource appIcon)
            : this()
        {
            _lastVersion = lastVersion;
            ApplicationIcon.Source = appIcon;
            // The install button and security message start hidden, and the completion handler
            // decides which one to reveal.
            InstallRelaunchButton.Visibility = Visibility.Hidden;
            Header.Text = string.Format(Properties.Resources.downloadingApplication, applicationName, _lastVersion.Version);
            Progress.Maximum = 100;
            Progress.Minimum = 0;
            // Compact height for the download phase; the completion handler raises it to 137 when
            // the security message must show.
            Height = 107;
            SecurityMessage.Visibility = Visibility.Hidden; 
        }
        #endregion
        #region Fields
        /// <summary>
        /// Release being installed; the download, verification and install steps all read its
        /// DownloadLink or DsaSignature.
        /// </summary>
        private Item _lastVersion;
        /// <summary>
        /// Full path of the downloaded installer, set by ShowDialog and read by verification and
        /// the install button.
        /// </summary>
        private string _temporaryPath;
        private string _temporayUpdatePath;
        #endregion
        #region Methods
        /// <summary>
        /// Hides Window.ShowDialog so the download starts before the modal loop. A call made
        /// through a Window reference reaches the base method and starts no download.
        /// </summary>
        public new bool? ShowDialog()
        {
            // The file name is the text after the last slash, so a link ending in /setup.msi gives
            // the extension .msi, which later selects the install command.
            string[] tab = _lastVersion.DownloadLink.Split('/');
            string filename = tab[tab.Length - 1];
            string ext = Path.GetExtension(filename);
            _temporayUpdatePath = Path.GetTempPath() + "\\SteedUpdate";
            if (!Directory.Exists(_temporayUpdatePath))
            {
                Directory.CreateDirectory(_temporayUpdatePath);
            }
            // A new GUID in each name keeps a download from overwriting an earlier one in the same
            // folder.
            _temporaryPath = _temporayUpdatePath +"\\"+ "Steed_setup_"+Guid.NewGuid() + ext;
            var client = new WebClient();
            client.DownloadProgressChanged +=Client_DownloadProgressChanged;
            client.DownloadFileCompleted +=Client_DownloadFileCompleted;
            var link = new Uri(_lastVersion.DownloadLink);
            client.DownloadFileAsync(link,_temporaryPath);
            return base.ShowDialog();
        }
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// On an error or cancellation, the handler returns early and leaves neither the install
        /// button nor the security message visible.
        /// </summary>
        private void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            Progress.Visibility = Visibility.Hidden;
            if (e.Error != null || e.Cancelled)
                return;
            InstallRelaunchButton.Visibility = Visibility.Visible;
            // An update without a signature counts as one that failed verification.
            bool dsaCheck = false;
            if (!String.IsNullOrEmpty(_lastVersion.DsaSignature))
            {
                if (File.Exists(_temporaryPath))
                {
                    if (!File.Exists(Path.GetFullPath(_temporaryPath)))
                    {
                        throw new FileNotFoundException();

                    }
                    dsaCheck = VerifyDSA();
                }
            }
            // Reached when the signature is empty, the file is absent, or verification fails. The
            // install button is hidden again and the warning is shown.
            if (!dsaCheck)
            {
                Height = 137;
                SecurityMessage.Visibility = Visibility.Visible;
                InstallRelaunchButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Takes the first loaded assembly with a manifest resource whose name contains
        /// AppUpdaterDSA.pub, ignoring case, and reads that resource as DSA public-key XML. It then
        /// verifies all the downloaded file's bytes against the Base64 signature from the release.
        /// Returns false if there is no entry assembly or no key resource.
        /// </summary>
        private bool VerifyDSA()
        {
            bool dsaVerified = false;
            // get DSA key from resource
            Assembly asm = Assembly.GetEntryAssembly();
            if (asm != null)
            {
                Stream keyStream = null;
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    const string publicKey = "AppUpdaterDSA.pub";
                    var resources = assembly.GetManifestResourceNames();
                    var resName = resources.FirstOrDefault(s => s.IndexOf(publicKey, StringComparison.OrdinalIgnoreCase) > -1);
                    if (string.IsNullOrEmpty(resName)) continue;
                
                    
                    keyStream = assembly.GetManifestResourceStream(resName);

                    if (keyStream != null)
                    {
                        break;
                    }
                }
                if (keyStream == null)
                    return false;
                var dsaCsp = new DSACryptoServiceProvider();
                using (var keyReader = new StreamReader(keyStream))
                {
                    string publicKey = keyReader.ReadToEnd();
                    dsaCsp.FromXmlString(publicKey);
                }

                // get DSA signature
                byte[] sig = Convert.FromBase64String(_lastVersion.DsaSignature);

                byte[] installerData = null;
                using (var installerStream = File.OpenRead(_temporaryPath))
                {
                    installerData = new byte[installerStream.Length];
                    installerStream.Read(installerData, 0, installerData.Length);
                }
                dsaVerified = dsaCsp.VerifyData(installerData, sig);


            }
            return dsaVerified;
        }
        /// <summary>
        /// Writes a batch file with three lines: the installer command, a cd back to the current
        /// directory, and the original command line, so the application restarts after setup. The
        /// batch file runs hidden and this process exits with code 0.
        /// </summary>
        private void InstallRelaunchButton_Click(object sender, RoutedEventArgs e)
        {
            string current = Environment.CommandLine;
            string currentFolder = Environment.CurrentDirectory;
            string fileBatchAfterUpdate = _temporayUpdatePath +"\\"+"Steed_update_"+Guid.NewGuid() + ".bat";
            string command = string.Empty;
            bool openInstaller = false;
            // Only .msi and .exe get a command, compared case-insensitively: msiexec /i installs a
            // package and cmd /C runs an executable.
            if (Path.GetExtension(_temporaryPath).ToLower().Equals(".msi"))
            {

                command = @"msiexec /i "+"\"" + _temporaryPath+"\"";
                openInstaller = true;
               
            }
            else if (Path.GetExtension(_temporaryPath).ToLower().Equals(".exe"))
            {
                command = "cmd /C \"" + _temporaryPath+"\"";
                openInstaller = true;
            }

            if (openInstaller)
            {
                StreamWriter sw = new StreamWriter(fileBatchAfterUpdate);
                sw.WriteLine(command);
                sw.WriteLine("cd " + currentFolder);
                sw.WriteLine(current);
                sw.Close();
                var info = new ProcessStartInfo
                {
                    FileName = fileBatchAfterUpdate,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                new Process { StartInfo = info }.Start();

                Environment.Exit(0);
            }
            else
            {
                // Any other extension ends the process with code -1 without running the download.
                Environment.Exit(-1);
            }
        }
        
        #endregion
    }
}
