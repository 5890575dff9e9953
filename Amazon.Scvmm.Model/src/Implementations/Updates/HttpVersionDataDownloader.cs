using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.Scvmm.Model.Interfaces.Updates;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations.Updates
{
    /// <summary>
    /// Downloads the version history document of the EC2 SCVMM Add-in over HTTP
    /// from the EC2 distribution point.
    /// </summary>
    public class HttpVersionDataDownloader : IVersionDataDownloader
    {
        public HttpVersionDataDownloader(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            Logger = logger;
        }

        /// <summary>
        /// Gets an instance of an object used to log messages.
        /// </summary>
        protected ILogger Logger { get; private set; }

        /// <summary>
        /// Downloads the version information.
        /// </summary>
        /// <returns>
        /// A string that contains data that may have been downloaded from some remote data store over
        /// a network connection.
        /// </returns>
        public async Task<string> DownloadVersionsAsync()
        {
            // The relative document name is resolved against the root URI. The trailing slash on
            // the root matters: without it, the last path segment would be replaced.
            var versionInformationUri = 
                new Uri(UpdateConstants.Ec2SccvmDistributionPoint, UpdateConstants.Ec2ScvmmVersionsDocument);

            try
            {
                // A new client is created and disposed on each call, so no HttpClient state is
                // shared between downloads.
                using (HttpClient client = new HttpClient())
                {
                    // GetStringAsync throws HttpRequestException when the response status is not a
                    // success code. That exception reaches the catch block below.
                    string result = await client.GetStringAsync(versionInformationUri);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat(
                    CultureInfo.InvariantCulture,
                    "Couldn't download the Addin version information from {0}: {1}",
                    versionInformationUri,
                    ex.Message);

                // The original exception is rethrown unchanged after logging, so the caller
                // decides how to fall back.
                throw;
            }  
        }
        
    }
}
