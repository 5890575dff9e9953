using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Amazon.Scvmm.Model;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;

using AmazonRegion = Amazon.EC2.Model.Region;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Class to read AWS Regions.
    /// </summary>
    public class AwsRegions : IAwsRegions
    {
        /// <summary>
        /// Guards both the fetch and DiscardRegionList, so a region list is never cleared while
        /// another thread is filling it, and concurrent callers trigger at most one DescribeRegions
        /// call.
        /// </summary>
        private object readLock = new object();

        private IAmazonClientFactory _clientFactory;
        private List<RegionEndpoint> _endpoints;
        private IAddInSettings _addinSettings;
        private ILogger _log;
        private INotificationRepository _notificationRepository;

        /// <summary>
        /// Create a AwsRegions class to fetch the list of AWS Regions
        /// </summary>
        /// <param name="log">Instance of <see cref="Amazon.Scvmm.Tools.Utilities.Logging.ILogger">ILogger</see>.</param>
        /// <param name="clientFactory">Instance of <see cref="Amazon.Scvmm.Model.Interfaces.IAmazonClientFactory">IAmazonClientFactory</see>
        /// to create an instance of an AWS request client.</param>
        /// <param name="addinSettings">Instance of <see cref="Amazon.Scvmm.Model.Interfaces.IAddInSettings">IAddInSettings</see>
        /// to retrieve settings.</param>
        /// <param name="notificationRepository">Instance of <see cref="Amazon.Scvmm.Model.Interfaces.INotificationRepository">INotificationRepository</see>
        /// provides the means to send messages to the user.</param>
        public AwsRegions(ILogger log, 
            IAmazonClientFactory clientFactory,
            IAddInSettings addinSettings,
            INotificationRepository notificationRepository)
        {
            if (log == null) { throw new ArgumentNullException("log"); }
            if (clientFactory == null) { throw new ArgumentNullException("clientFactory"); }
            if (addinSettings == null) { throw new ArgumentNullException("addinSettings"); }
            if (notificationRepository == null) { throw new ArgumentNullException("notificationRepository"); }

            _log = log;
            _clientFactory = clientFactory;
            _addinSettings = addinSettings;
            _notificationRepository = notificationRepository;
        }

        /// <summary>
        /// Until a fetch succeeds this falls back to the SDK's built-in region list, so the name
        /// lookups below still work offline or before credentials exist.
        /// </summary>
        private IEnumerable<RegionEndpoint> Endpoints
        {
            get
            {
                return _endpoints ?? RegionEndpoint.EnumerableAllRegions;
            }
        }

        /// <summary>
        /// Retrieve the list of all AWS Regions.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}">IEnumerable</see>
        /// of <see cref="Amazon.Runtime.RegionEndpoint">RegionEndpoint</see>
        /// objects associated with each AWS region.</returns>
        public Task<IEnumerable<RegionEndpoint>> GetAllAwsRegionsAsync()
        {
            return Task.Run(() =>
            {
                // The check and the fetch happen under one lock; without it two callers could both
                // see null and both call the API.
                lock (readLock)
                {
                    if (_endpoints != null)
                    {
                        return _endpoints;
                    }

                    // A failed fetch leaves _endpoints null, so the next call tries the API again
                    // instead of caching the failure.
                    bool fetchSuccess = FetchRegions();

                    // On failure the caller still gets the SDK's built-in list rather than an
                    // empty one.
                    return !fetchSuccess ? RegionEndpoint.EnumerableAllRegions : _endpoints;
                }
            });
        }

        /// <summary>
        /// Utility method to fetch regions via the API.
        /// </summary>
        /// <returns>bool indicating the success or failure of the call.</returns>
        private bool FetchRegions()
        {
            // The outer try covers client creation, where a missing SDK profile surfaces; the
            // inner try covers only the API call.
            try
            {
                using (var ec2 = _clientFactory.CreateAmazonEC2Client(GetEndpoint()))
                {
                    try
                    {
                        DescribeRegionsResponse response = ec2.DescribeRegions(new DescribeRegionsRequest());

                        List<RegionEndpoint> list = new List<RegionEndpoint>();

                        foreach (AmazonRegion region in response.Regions)
                        {
                            string name = region.RegionName;
                            // Each returned name is mapped through the SDK, so the list holds
                            // RegionEndpoint objects the rest of the add-in can use directly.
                            var ep = RegionEndpoint.GetBySystemName(name);
                            list.Add(ep);
                        }

                        // Assigned only after the loop completes, so readers never see a partly
                        // built list.
                        _endpoints = list;

                        return true;
                    }
                    catch (AmazonEC2Exception amEx)
                    {
                        _log.Error(ErrorMessages.AwsRegions_FetchRegions_Title, amEx);
                        String message = Notifications.NotificationHelper.GetMessageFromException(amEx, ErrorMessages.AwsRegions_FetchRegions_Operation);
                        _notificationRepository.AddNotification(new Notifications.ErrorNotification(ErrorMessages.AwsRegions_FetchRegions_Title, message, DateTimeOffset.Now, amEx));

                        // Failure is reported to the user and logged, then signalled through the
                        // return value rather than rethrown.
                        return false;
                    }
                }
            }
            catch (InvalidSdkProfileException ex)
            {
                // Not a fatal error, just log as Info
                _log.Info("Could not find AWS SDK Profile. This is normal before setting AWS Credentials.", ex);
            }

            // Reached only when no SDK profile exists; that case is logged as Info and shown to no
            // one.
            return false;
        }

        /// <summary>
        /// Picks the endpoint used to call DescribeRegions: the configured default region when the
        /// SDK recognises it, otherwise US East 1.
        /// </summary>
        private RegionEndpoint GetEndpoint()
        {
            // Use US-EAST-1 as the default region to get list of regions.
            RegionEndpoint ep = RegionEndpoint.USEast1;

            string regionName = _addinSettings.DefaultRegionSystemName;

            if (!String.IsNullOrEmpty(regionName))
            {
                // Swap default region if available.
                RegionEndpoint temp = RegionEndpoint.GetBySystemName(regionName);
                // GetBySystemName returns an endpoint named "Unknown" for names it does not know,
                // so such a setting falls back to US East 1.
                if (temp.DisplayName != "Unknown")
                {
                    ep = temp;
                }
            }

            return ep;
        }

        /// <summary>
        /// Convert the AWS System name of a region to its Display name,
        /// which is not a linear relation.
        /// Example: "us-east-1" => "US East (N. Virginia)"
        /// </summary>
        /// <param name="regionSystemName">System name of a region.</param>
        /// <param name="regionDisplayName">Display name of the region.</param>
        /// <returns>True on converted value found, false otherwise.</returns>
        public bool TryGetRegionDisplayName(string regionSystemName, out string regionDisplayName)
        {
            // An empty or unmatched name yields false with an empty display name, never null.
            RegionEndpoint ep = null;
            bool success = TryGetRegionEndpointFromSystemName(regionSystemName, out ep);

            if (success && ep != null)
            {
                regionDisplayName = ep.DisplayName;
            }
            else
            {
                // Set defaults and failure.
                regionDisplayName = String.Empty;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Convert the AWS Display name of a region to its System name.
        /// Example: "US East (N. Virginia)" => "us-east-1"
        /// </summary>
        /// <param name="regionDisplayName">Display name of a region.</param>
        /// <param name="regionSystemName">System name of the region.</param>
        /// <returns>True on converted value found, false otherwise.</returns>
        public bool TryGetRegionSystemName(string regionDisplayName, out string regionSystemName)
        {
            // An empty or unmatched name yields false with an empty system name, never null.
            RegionEndpoint ep = null;
            bool success = TryGetRegionEndpointFromDisplayName(regionDisplayName, out ep);

            if (success && ep != null)
            {
                regionSystemName = ep.SystemName;
            }
            else
            {
                // Set defaults and failure.
                regionSystemName = String.Empty;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Find the AWS Region Endpoint object based upon the DISPLAY name of 
        /// the region.
        /// </summary>
        /// <param name="regionDisplayName">The display name of the AWS Region.</param>
        /// <param name="endpoint">The output AWS Region endpoint object.</param>
        /// <returns>True if the AWS Region was found in the list of regions.</returns>
        public bool TryGetRegionEndpointFromDisplayName(string regionDisplayName, out RegionEndpoint endpoint)
        {
            bool success = false;
            endpoint = null;

            try
            {
                // The comparison is case-insensitive in the current culture; SingleOrDefault
                // throws when two regions share a display name, which the catch turns into false.
                RegionEndpoint temp = Endpoints.Where(r => 
                    String.Compare(r.DisplayName, regionDisplayName, StringComparison.CurrentCultureIgnoreCase) == 0).
                    SingleOrDefault();

                if (temp != null)
                {
                    endpoint = temp;
                    success = true;
                }
            }
            catch(InvalidOperationException)
            {
                // More than one region found.
            }

            // False covers both no match and more than one match; endpoint is then null.
            return success;
        }

        /// <summary>
        /// Find the AWS Region Endpoint object based upon the SYSTEM name of 
        /// the region.
        /// </summary>
        /// <param name="systemDisplayName">The system name of the AWS Region.</param>
        /// <param name="endpoint">The output AWS Region endpoint object.</param>
        /// <returns>True if the AWS Region was found in the list of regions.</returns>
        public bool TryGetRegionEndpointFromSystemName(string systemDisplayName, out RegionEndpoint endpoint)
        {
            bool success = false;

            // FirstOrDefault means a duplicate system name returns the first match instead of
            // failing, unlike the display-name lookup.
            var temp = Endpoints.Where(r =>
                    String.Compare(r.SystemName, systemDisplayName, StringComparison.CurrentCultureIgnoreCase) == 0).
                    FirstOrDefault();

            if (temp != null)
            {
                endpoint = temp;
                success = true;
            }
            else
            {
                endpoint = null;
            }

            return success;
        }

        /// <summary>
        /// Forces the next GetAllAwsRegionsAsync to query the API again, for example after
        /// credentials change.
        /// </summary>
        public void DiscardRegionList()
        {
            lock (readLock)
            {
                _endpoints = null;
            }
        }
    }
}
