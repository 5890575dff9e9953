/*
 * Reads an appcast feed for a newer release and drives the WPF dialogs that offer it. Start runs a
 * background pass that does nothing on first run, may ask the user once whether to check, and
 * otherwise checks only after the configured interval. CheckForUpdate runs an on-demand check with
 * a progress window, then shows an update or up-to-date dialog. Both paths use IsUpdateRequired,
 * which takes the 32- or 64-bit feed entry and compares it with the stored configuration. Work
 * runs on BackgroundWorker threads, and every window is queued onto the application dispatcher.
 */
using System;
using System.ComponentModel;
using System.IO;

using SybeTra.AppUpdater.AppCast;
using SybeTra.AppUpdater.UI;

namespace SybeTra.AppUpdater
{
    public class Updater
    {
        private string _appCastFeedUrl;
        private string _assemblyName;
        private ConfigurationType _configurationType;
        private IConfiguration _configuration;
        /// <summary>
        /// Seconds that must pass since LastCheckTime before an automatic check; -1 makes every
        /// Start check.
        /// </summary>
        private double _checkFrequency;
        /// <summary>
        /// Assigned on the dispatcher by ShowCheckForUpdate and closed from CheckProcess's worker
        /// through another dispatcher request.
        /// </summary>
        private CheckForUpdate _checkForUpdateWindow;

        public Updater(string appCastFeedUrl)
            : this(appCastFeedUrl, null, ConfigurationType.Settings)
        { }

        public Updater(string appCastFeedUrl, string assemblyName)
            : this(appCastFeedUrl, assemblyName, ConfigurationType.Settings)
        { }

        /// <summary>
        /// The assemblyPath argument becomes _assemblyName, which is passed to the configuration
        /// classes and AssemblyInformations; the one-argument overload passes null.
        /// </summary>
        public Updater(string appCastFeedUrl, string assemblyPath, ConfigurationType configurationType)
        {
            _appCastFeedUrl = appCastFeedUrl;
            _assemblyName = assemblyPath;
            _configurationType = configurationType;
            _checkFrequency = 0;

            EnableDeviceProfiling = false;
            EnableAutoUpdate = false;
            X64Installer = false;
            AllowAskForUpdate = true;
        }

        public event CheckProcessStarted CheckProcessStarted;

        public event CheckProcessFinished CheckProcessFinished;

        public event UpdateDetected UpdateDetected;

        public bool EnableDeviceProfiling { get; set; }

        public string DeviceProfilingUrl { get; set; }

        public bool EnableAutoUpdate { get; set; }

        public bool X64Installer { get; set; }

        public bool AllowAskForUpdate { get; set; }

        /// <summary>
        /// For Settings and Registery, each get constructs a new configuration object from
        /// _assemblyName. Only Custom, or any value outside the enum, returns the stored instance.
        /// The setter is ignored unless the type is Custom.
        /// </summary>
        public IConfiguration Configuration
        {
            get
            {
                switch (_configurationType)
                {
                    case ConfigurationType.Settings:
                        return new SettingsConfiguration(_assemblyName);

                    case ConfigurationType.Registery:
                        return new RegistryConfiguration(_assemblyName);

                    case ConfigurationType.Custom:
                    default:
                        return _configuration;
                }
            }
            set
            {
                if (_configurationType == ConfigurationType.Custom)
                {
                    _configuration = value;
                }
            }
        }

        public System.Windows.Media.ImageSource AppIcon { get; set; }

        /// <summary>
        /// The null check can only fail for Custom, or an out-of-range type, when nothing was
        /// assigned to Configuration.
        /// </summary>
        public void Start(double checkFrequency)
        {
            IConfiguration config = this.Configuration;
            if (config == null)
            {
                throw new Exception("the configuration cannot be null.");
            }

            _checkFrequency = checkFrequency;

            // Runs synchronously on the caller's thread before the background pass starts.
            this.CleanupPreviousUpdate();
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(this.UpdateProcess);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Skips the configuration and CheckForUpdate-flag checks that Start and UpdateProcess
        /// apply. The progress window is queued before the worker starts, so its open request
        /// precedes the close request that CheckProcess queues.
        /// </summary>
        public void CheckForUpdate()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(this.CheckProcess);
            ShowCheckForUpdate();

            bw.RunWorkerAsync();
        }

        private void CleanupPreviousUpdate()
        {
            // A failed delete is only written to the console, so Start still proceeds.
            try
            {
                if (Directory.Exists(Path.GetTempPath() + @"\SteedUpdate"))
                {
                    Directory.Delete(Path.GetTempPath() + @"\SteedUpdate", true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot delete temporary folder: {0}", e.Message);
            }
        }

        /// <summary>
        /// Called from a worker thread; assembly details are read there before the dialog is
        /// queued.
        /// </summary>
        private void ShowUpdateNeeded(Item lastVersion)
        {
            AssemblyInformations assemblyInfo = new AssemblyInformations(_assemblyName);

            // Send priority puts this dialog ahead of other queued dispatcher work; the request
            // that closes the progress window, queued before it at the same priority, runs first.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                    new Action(() =>
                    {
                        UpdateNeeded update = new UpdateNeeded(lastVersion, assemblyInfo.ProductName, assemblyInfo.ProductVersion, AppIcon);
                        update.Owner = System.Windows.Application.Current.MainWindow;

                        bool? result = update.ShowDialog();

                        IConfiguration config;
                        // An explicit decline without Remind stores this version as
                        // SkipThisVersion, which IsUpdateRequired then compares against.
                        // Acceptance opens the download dialog, and a null result does nothing.
                        if (!result.GetValueOrDefault() && result != null)
                        {
                            if (!update.Remind)
                            {
                                config = this.Configuration;
                                config.SetVersionToSkip(lastVersion.Version);
                            }
                        }
                        else if (result.GetValueOrDefault() && result != null)
                        {
                            ShowDownloadAndInstall(lastVersion);
                        }
                    }));
        }

        /// <summary>
        /// Queued at Normal priority from inside the UpdateNeeded callback, so it opens after that
        /// callback returns.
        /// </summary>
        private void ShowDownloadAndInstall(Item lastVersion)
        {
            AssemblyInformations assemblyInfo = new AssemblyInformations(_assemblyName);

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    DownloadInstall dlInstall = new DownloadInstall(lastVersion, assemblyInfo.ProductName, AppIcon);
                    dlInstall.Owner = System.Windows.Application.Current.MainWindow;
                    dlInstall.ShowDialog();
                }));
        }

        private void ShowCheckForUpdate()
        {
            // Send priority, as the request that closes this window when the check ends.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    _checkForUpdateWindow = new CheckForUpdate(AppIcon);
                    _checkForUpdateWindow.Owner = System.Windows.Application.Current.MainWindow;
                    // ShowDialog keeps this callback open until CheckProcess's close request runs.
                    _checkForUpdateWindow.ShowDialog();
                }));
        }

        /// <summary>
        /// Normal priority puts this after the Send-priority request that closes the progress
        /// window.
        /// </summary>
        private void ShowUpToDate()
        {
            AssemblyInformations assemblyInfo = new AssemblyInformations(_assemblyName);

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
               new Action(() =>
                {
                    UpToDate uptodate = new UpToDate(assemblyInfo.ProductName, AppIcon);
                    uptodate.Owner = System.Windows.Application.Current.MainWindow;
                    uptodate.ShowDialog();
                }));
        }

        /// <summary>
        /// An explicit no turns automatic checks off, while yes or a null result turns them on.
        /// Either way a check time is recorded; UpdateProcess only asks while LastCheckTime equals
        /// DateTime.MinValue.
        /// </summary>
        private void ShowAskForUpdate()
        {
            AssemblyInformations assemblyInfo = new AssemblyInformations(_assemblyName);

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
               new Action(() =>
               {
                   AskForUpdate dlask = new AskForUpdate(assemblyInfo.ProductName, AppIcon);
                   dlask.Owner = System.Windows.Application.Current.MainWindow;

                   bool? dlAskResult = dlask.ShowDialog();

                   IConfiguration config = this.Configuration;

                   BackgroundWorker bw;

                   if (!dlAskResult.GetValueOrDefault() && dlAskResult != null)
                   {
                       config.SetCheckForUpdate(false);
                   }
                   else
                   {
                       config.SetCheckForUpdate(true);
                   }
                   config.SetLastCheckTime();

                   // The check runs whatever the answer, because PerformCheck does not read the
                   // CheckForUpdate flag.
                   bw = new BackgroundWorker();
                   bw.DoWork += new DoWorkEventHandler(this.PerformCheck);
                   bw.RunWorkerAsync();
               }));
        }

        /// <summary>
        /// Any exception from the feed yields a null entry and false. The check time is recorded
        /// only when the feed returned an entry.
        /// </summary>
        private bool IsUpdateRequired(out Item lastVersion)
        {
            Feed feed = new Feed(_appCastFeedUrl);

            try
            {
                if (X64Installer == true)
                {
                    lastVersion = feed.GetLastVersion(SupportedOS.Win64);
                }
                else
                {
                    lastVersion = feed.GetLastVersion(SupportedOS.Win32);
                }
            }
            catch(Exception)
            {
                lastVersion = null;
            }

            if (lastVersion == null)
            {
                return false;
            }

            IConfiguration config = this.Configuration;
            config.SetLastCheckTime();

            // Exact string comparison with the stored skipped version.
            if (lastVersion.Version.Equals(config.SkipThisVersion))
            {
                return false;
            }

            // Both strings must parse as System.Version; a malformed value is treated as no
            // update.
            Version installedVersion;
            Version lastVersionVersion;
            if (!Version.TryParse(config.InstalledVersion, out installedVersion)
                || !Version.TryParse(lastVersion.Version, out lastVersionVersion))
            {
                return false;
            }

            // Comparison is numeric per component: installed "1.2.0" against feed "1.10.0" parses
            // as 1.10.0 > 1.2.0, so an update is required; an equal or older feed version is not
            // an update.
            if (lastVersionVersion <= installedVersion)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// DoWork adapter so ShowAskForUpdate can run the check on a worker.
        /// </summary>
        void PerformCheck(object sender, DoWorkEventArgs e)
        {
            this.PerformCheck();
        }

        /// <summary>
        /// The quiet path shows nothing when no update is found. UpdateDetected is raised on the
        /// worker thread before the dialog is queued.
        /// </summary>
        private void PerformCheck()
        {
            Item lastVersion = null;

            if (this.IsUpdateRequired(out lastVersion) == true)
            {
                if (UpdateDetected != null)
                {
                    UpdateDetected(this);
                }

                ShowUpdateNeeded(lastVersion);
            }
        }

        /// <summary>
        /// Events here are raised on the worker thread. CheckProcessFinished fires once the dialogs
        /// are queued, because BeginInvoke does not wait for the user.
        /// </summary>
        private void CheckProcess(object sender, DoWorkEventArgs e)
        {
            if (CheckProcessStarted != null)
                CheckProcessStarted(this);


            Item lastVersion = null;
            bool isUpdateRequired = this.IsUpdateRequired(out lastVersion);

            // Queued at Send priority so the progress window closes before the result dialog
            // opens, and after the request at the same priority that opens it.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    // The field is set by the Send-priority request from ShowCheckForUpdate, which
                    // was queued earlier and so runs first.
                    _checkForUpdateWindow.Close();
                }));

            if (isUpdateRequired == true)
            {
                if (UpdateDetected != null)
                {
                    UpdateDetected(this);
                }

                ShowUpdateNeeded(lastVersion);
            }
            else
            {
                ShowUpToDate();
            }

            if (CheckProcessFinished != null)
            {
                CheckProcessFinished(this);
            }

        }

        /// <summary>
        /// On first run this only sets DidRunOnce and returns. The next Start can then reach the
        /// ask or the interval check.
        /// </summary>
        private void UpdateProcess(object sender, DoWorkEventArgs e)
        {
            if (CheckProcessStarted != null)
                CheckProcessStarted(this);

            IConfiguration config = this.Configuration;

            if (config.DidRunOnce == false)
            {
                config.SetDidRunOnce(true);
                return;
            }

            // With AllowAskForUpdate false, the ask step is skipped and control moves to the
            // CheckForUpdate flag.
            if (config.LastCheckTime.CompareTo(DateTime.MinValue) == 0 && AllowAskForUpdate)
            {
                ShowAskForUpdate();
                return;
            }

            if (config.CheckForUpdate == false)
                return;

            // LastCheckTime is measured against UtcNow. Example: with a frequency of 86400, a
            // check two days old gives 172800 seconds, which is greater, so a check runs.
            TimeSpan span = DateTime.UtcNow.Subtract(config.LastCheckTime);

            // CompareTo returning 1 means strictly greater, so a frequency of 0 checks whenever
            // any time has passed.
            if (span.TotalSeconds.CompareTo(_checkFrequency) == 1 || _checkFrequency == -1)
            {
                PerformCheck();
            }

            if (CheckProcessFinished != null)
            {
                CheckProcessFinished(this);
            }
        }
    }
}
