/*
 * Checks for a newer version of the add-in and exposes the outcome as bindable properties.
 * CheckForUpdatesAsync awaits the checker's result. If a newer version exists, it posts
 * UpdateNewVersionInformation through the dispatcher, which sets LatestVersion and HasUpdate, adds
 * an UpdateNotification and logs. If the current version is already the latest, it sets
 * LatestVersion directly and logs. Any other outcome only logs a warning. All four dependencies
 * are required by the constructor and are only assigned there.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Amazon.Scvmm.ViewModel.Interfaces;
using GalaSoft.MvvmLight;

namespace Amazon.Scvmm.ViewModel.Updates
{
    public class AddinUpdatesViewModel : ViewModelBase
    {
        public AddinUpdatesViewModel(IAddinUpdateChecker updateChecker, ILogger logger, IDispatcher dispatcher,
            INotificationRepository notificationRepository)
        {
            // Each dependency is checked before any is stored, so a failed check leaves no
            // partially set up instance.
            if (updateChecker == null)
            {
                throw new ArgumentNullException("updateChecker");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (notificationRepository == null)
            {
                throw new ArgumentNullException("notificationRepository");
            }

            this.UpdateChecker = updateChecker;
            this.Logger = logger;
            this.Dispatcher = dispatcher;
            this.NotificationRepository = notificationRepository;
        }

        protected IAddinUpdateChecker UpdateChecker { get; private set; }

        protected ILogger Logger { get; private set; }

        protected IDispatcher Dispatcher { get; private set; }

        protected INotificationRepository NotificationRepository { get; private set; }

        private bool hasUpdates;
        public bool HasUpdate
        {
            get
            {
                return this.hasUpdates;
            }
            private set
            {
                // The MvvmLight Set helper stores the value and raises PropertyChanged only when
                // the value differs, so bindings refresh on a real change.
                this.Set(ref this.hasUpdates, value);
            }
        }

        private AddinVersionViewModel latestVersion;
        public AddinVersionViewModel LatestVersion
        {
            get
            {
                return this.latestVersion;
            }
            private set
            {
                // Also set through Set, so a view bound to LatestVersion sees each new wrapper
                // object.
                this.Set(ref this.latestVersion, value);
            }
        }

        public async Task CheckForUpdatesAsync()
        {
            // Item1 is the outcome and Item2 the version data; both success branches read
            // Item2.CurrentVersion.
            Tuple<UpdateCheckResult, IAddinVersions> result = await this.UpdateChecker.CheckForNewVersionAsync();
            if (result.Item1 == UpdateCheckResult.NewerVersionAvailable)
            {
                var newAddin = result.Item2.CurrentVersion;

                // The bound properties and the notification are updated by a callback posted to
                // the dispatcher, which receives newAddin as its single argument.
                this.Dispatcher.BeginInvokeAsync(
                    new UpdateNewVersionAvailability(this.UpdateNewVersionInformation),
                    newAddin);
            }
            else if (result.Item1 == UpdateCheckResult.UsingMostRecentVersion)
            {
                // In this branch HasUpdate keeps its existing value; only LatestVersion is
                // replaced.
                this.LatestVersion = new AddinVersionViewModel(result.Item2.CurrentVersion);
                this.Logger.InfoFormat(
                    CultureInfo.InvariantCulture,
                    "Using the latest version of the add-in (version {0} - {1})",
                    this.LatestVersion.FriendlyVersion,
                    this.LatestVersion.FileName);
            }
            else
            {
                // Reached for any UpdateCheckResult other than the two handled above.
                this.Logger.WarnFormat("Unable to check for a new version of the add-in");
            }
        }

        /// <summary>
        /// Runs through the dispatcher. LatestVersion is assigned first because the log message
        /// below reads its FriendlyVersion and FileName.
        /// </summary>
        private void UpdateNewVersionInformation(IAddinVersion newVersion)
        {
            this.LatestVersion = new AddinVersionViewModel(newVersion);
            this.HasUpdate = true;

            this.NotificationRepository.AddNotification(new UpdateNotification(newVersion));

            this.Logger.InfoFormat(
                CultureInfo.InvariantCulture,
                "A new version of the add-in is available (version {0} - {1})",
                this.LatestVersion.FriendlyVersion,
                this.LatestVersion.FileName);
        }

        /// <summary>
        /// Matches the signature of UpdateNewVersionInformation so it can be handed to the
        /// dispatcher as a delegate taking one IAddinVersion.
        /// </summary>
        private delegate void UpdateNewVersionAvailability(IAddinVersion newVersion);
    }
}
