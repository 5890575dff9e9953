/*
 * Compares the running add-in's major.minor version with the newest downloadable version. It
 * returns the verdict together with the downloaded version list. Any exception during the download
 * or the comparison is logged and yields CouldNotCheckForUpdates with a null version list, e.g.
 * when CurrentVersion is null.
 */
namespace Amazon.Scvmm.Model.Implementations.Updates
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using Model.Interfaces.Updates;
    using Tools.Utilities.Logging;

    public class AddinUpdateChecker : IAddinUpdateChecker
    {
        public AddinUpdateChecker(ILogger logger, IDownloadableVersionsProvider downloadProvider, IAddinVersionProvider versionProvider)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            if (downloadProvider == null)
            {
                throw new ArgumentNullException("downloadProvider");
            }

            if (versionProvider == null)
            {
                throw new ArgumentNullException("versionProvider");
            }

            this.Logger = logger;
            this.DownloadProvider = downloadProvider;
            this.VersionProvider = versionProvider;
        }

        protected ILogger Logger { get; private set; }

        protected IDownloadableVersionsProvider DownloadProvider { get; private set; }

        protected IAddinVersionProvider VersionProvider { get; private set; }

        /// <summary>
        /// Returns whatever the download provider yields, with no caching, so each call fetches
        /// again.
        /// </summary>
        public async Task<IAddinVersions> GetAvailableAddinVersions()
        {
            var updateInfo = await this.DownloadProvider.GetDownloadableVersionsAsync();
            return updateInfo;
        }

        public async Task<Tuple<UpdateCheckResult, IAddinVersions>> CheckForNewVersionAsync()
        {
            UpdateCheckResult result;
            IAddinVersions availbleVersions;
            try
            {
                availbleVersions = await this.GetAvailableAddinVersions();
                var addinVersion = this.VersionProvider.AddinVersion;
                // Build and revision are dropped, so running 1.2.5 against an available 1.2
                // compares equal and reports UsingMostRecentVersion.
                var currentVersion = new Version(addinVersion.Major, addinVersion.Minor);
                var newestVersion = new Version(availbleVersions.CurrentVersion.MajorVersion, availbleVersions.CurrentVersion.MinorVersion);

                // Version overloads ==, so this compares values rather than references.
                if (newestVersion == currentVersion)
                {
                    return new Tuple<UpdateCheckResult, IAddinVersions>(UpdateCheckResult.UsingMostRecentVersion, availbleVersions);
                }

                if (newestVersion > currentVersion)
                {
                    return new Tuple<UpdateCheckResult, IAddinVersions>(UpdateCheckResult.NewerVersionAvailable, availbleVersions);
                }

                // Reached when the downloadable version is older than the running one, e.g.
                // running 1.3 against 1.2; the version list is still returned.
                return new Tuple<UpdateCheckResult, IAddinVersions>(UpdateCheckResult.CouldNotCheckForUpdates, availbleVersions);
            }
            catch (Exception ex)
            {
                this.Logger.ErrorFormat(CultureInfo.InvariantCulture, 
                    "Could not check if a newer version of the addin is available to download: {0}", ex.Message);
                result = UpdateCheckResult.CouldNotCheckForUpdates;
                availbleVersions = null;
            }

            // Only reached from the catch block, because every path in the try block returns
            // directly.
            return new Tuple<UpdateCheckResult, IAddinVersions>(result, availbleVersions);
        }
    }
}
