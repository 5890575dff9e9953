using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Newtonsoft.Json;

namespace Amazon.Scvmm.Model.Implementations.Updates
{
    /// <summary>
    /// Provides information about the different versions of the EC2 SCVMM Add-in that are 
    /// available for download either from the EC2 distribution point or some other location
    /// as configured.
    /// </summary>
    public class DownloadableVersionsProvider : IDownloadableVersionsProvider
    {
        public DownloadableVersionsProvider(ILogger logger, IVersionDataDownloader versionDownloader)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            if (versionDownloader == null)
            {
                throw new ArgumentNullException("versionDownloader");
            }

            Logger = logger;
            Downloader = versionDownloader;
        }

        /// <summary>
        /// Gets an instance of an object used to log messages.
        /// </summary>
        protected ILogger Logger { get; private set; }

        /// <summary>
        /// Gets an instance of an object used to download version data from a remote location.
        /// </summary>
        protected IVersionDataDownloader Downloader { get; private set; }

        /// <summary>
        /// Gets the download versions for the EC2 SCVMM Add-in.
        /// </summary>
        /// <returns>A <see cref="IAddinVersions"/> object that represents the current version of the Add-in and any
        /// previous versions that are available for download. If there are no previous versions, or if
        /// the versions cannot be downloaded, a reasonable default is provided instead.</returns>
        /// <remarks>
        /// This method downloads the version information from the distribution point,
        /// which may take some time. This operation should therefore be performed asynchronously.
        /// </remarks>
        public async Task<IAddinVersions> GetDownloadableVersionsAsync()
        {
            AddinVersions info;
            try
            {
                // Any failure in the download or in parsing is caught below. This method therefore
                // never throws; it returns the default information instead.
                string jsonData = await Downloader.DownloadVersionsAsync();
                info = JsonConvert.DeserializeObject<AddinVersions>(jsonData);

                // DeserializeObject returns null for empty input or a literal "null". In that case
                // the default is used and no URI rewriting is done.
                if (info == null)
                {
                    info = CreateDefaultVersionInformation();
                }
                else
                {
                    // File names in the document are relative. They are resolved against the
                    // distribution point here, so each FileName holds a full URI after this call.
                    MakeVersionFileNameAbsoluteUri(info);
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(
                    CultureInfo.InvariantCulture,
                    "Unable to download the add-in version information: {0}",
                    ex.Message);

                // The default is version 0.0, so it should never compare as newer than any
                // installed version.
                info = CreateDefaultVersionInformation();
            }

            return info;
        }

        private static void MakeVersionFileNameAbsoluteUri(AddinVersions versionInformation)
        {
            SetDownloadUriForVersion(versionInformation.CurrentVersion);
            // Null entries inside the previousVersions array are not filtered out. A null entry
            // would throw a NullReferenceException when SetDownloadUriForVersion reads its
            // FileName.
            foreach (var previousVersion in versionInformation.PreviousVersions)
            {
                SetDownloadUriForVersion(previousVersion);
            }
        }

        private static void SetDownloadUriForVersion(IAddinVersion version)
        {
            // The cast is needed because the IAddinVersion interface exposes FileName without a
            // setter here. It relies on the deserializer always producing AddinVersion instances.
            var ec2Version = (AddinVersion)version;
            ec2Version.FileName = GetAbsoluteVersionUri(version);
        }


        private static string GetAbsoluteVersionUri(IAddinVersion version)
        {
            var versionUriString = string.Empty;
            if (!string.IsNullOrEmpty(version.FileName))
            {
                var versionUri = new Uri(
                    UpdateConstants.Ec2SccvmDistributionPoint,
                    version.FileName);
                versionUriString = versionUri.ToString();
            }
            return versionUriString;
        }

        /// <summary>
        /// This method builds a fresh object on every call, so callers can change FileName safely.
        /// </summary>
        private static AddinVersions CreateDefaultVersionInformation()
        {
            // Create a default version to preserve an existing executable path.
            return new AddinVersions(AddinVersion.GetDefaultAddinVersion(), new AddinVersion[0]);
        }
    }
}
