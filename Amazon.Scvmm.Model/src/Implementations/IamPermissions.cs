using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.EC2;
using Amazon.IdentityManagement;
using Amazon.IdentityManagement.Model;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// See <see cref="IIamPermissions"/> for more information
    /// </summary>
    public class IamPermissions : IIamPermissions
    {
        #region Private Fields

        /// <summary>
        /// For locking data access
        /// </summary>
        private ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Contains the cached instance profiles
        /// </summary>
        private Dictionary<string, IamInstanceProfile> _profiles;

        /// <summary>
        /// Externally-viewable read-only list
        /// </summary>
        private List<IamInstanceProfile> _externalList;

        /// <summary>
        /// The time of the last complete cache update
        /// </summary>
        private DateTimeOffset _lastFullUpdate = DateTimeOffset.MinValue;

        /// <summary>
        /// Object to log messages to
        /// </summary>
        private ILogger _log;

        /// <summary>
        /// Determines how caching should be done
        /// </summary>
        private ICacheConfiguration _cacheConfiguration;

        /// <summary>
        /// True if all instance profiles for the current account have been pulled down into the cache
        /// </summary>
        private bool _fullyCached;

        /// <summary>
        /// Object for creating Amazon API clients
        /// </summary>
        private IAmazonClientFactory _clientFactory;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="IamPermissions" /> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="cacheConfiguration">The cache configuration.</param>
        /// <param name="clientFactory">The client factory.</param>
        /// <exception cref="System.ArgumentNullException">
        /// log
        /// or
        /// cacheConfiguration
        /// or
        /// clientFactory
        /// </exception>
        public IamPermissions(ILogger log, ICacheConfiguration cacheConfiguration, IAmazonClientFactory clientFactory)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (cacheConfiguration == null)
            {
                throw new ArgumentNullException("cacheConfiguration");
            }

            if (clientFactory == null)
            {
                throw new ArgumentNullException("clientFactory");
            }
            _log = log;
            _cacheConfiguration = cacheConfiguration;
            _clientFactory = clientFactory;
            _profiles = new Dictionary<string, IamInstanceProfile>();
        }
        #endregion

        #region Events

        /// <summary>
        /// Event triggered when new instance profiles are added to the cache.
        /// </summary>
        public event EventHandler<IEnumerable<IIamInstanceProfile>> OnCreateInstanceProfile;

        #endregion

        #region IIamPermissions Members

        /// <inheritdoc/>
        public Task<IEnumerable<IIamInstanceProfile>> GetInstanceProfilesAsync(CancellationToken token)
        {
            return Task.Run<IEnumerable<IIamInstanceProfile>>(() =>
            {
                // Only one thread at a time can hold an upgradeable read lock, so concurrent
                // callers are serialized here. This also lets DoGetInstanceProfiles upgrade to the
                // write lock without deadlocking.
                _readWriteLock.EnterUpgradeableReadLock();
                try
                {
                    if (FullValidCache)
                    {
                        // Once the cache is fully loaded and not stale, no service call is made.
                        return ExternalList;
                    }
                    return DoGetInstanceProfiles(token);
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            });
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Current instance profiles as a read-only list
        /// </summary>
        private List<IamInstanceProfile> ExternalList
        {
            get
            {
                if (_externalList == null)
                {
                    // The snapshot is rebuilt only after it is cleared by adding or removing a
                    // profile. Callers that already received a list keep their old copy.
                    _externalList = _profiles.Values.ToList();
                }
                return _externalList;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Performs a refresh of the instance profile cache immediately
        /// </summary>
        /// <param name="token">For cancelling the operation</param>
        /// <returns>The list of instance profiles</returns>
        /// <exception cref="Ec2AddInException">
        /// Error fetching Instance profiles
        /// </exception>
        private IEnumerable<IIamInstanceProfile> DoGetInstanceProfiles(CancellationToken token)
        {
            using (IAmazonIdentityManagementService iam = _clientFactory.CreateAmazonIamClient())
            {
                // This upgrades from the caller's upgradeable read lock, so the cache is never
                // read halfway through a refresh.
                _readWriteLock.EnterWriteLock();
                try
                {
                    Func<ListInstanceProfilesRequest, Task<ListInstanceProfilesResponse>> apiMethod = (ListInstanceProfilesRequest r) => iam.ListInstanceProfilesAsync(r);
                    ListInstanceProfilesRequest request = new ListInstanceProfilesRequest()
                    {
                        PathPrefix = "/",
                    };

                    List<IIamInstanceProfile> newProfiles = new List<IIamInstanceProfile>();
                    HashSet<string> seenIds = new HashSet<string>();
                    ListInstanceProfilesResponse response = null;
                    bool done = false;

                    // The first page is requested before the loop. Each later request is started
                    // before the current page is processed, so the next network call overlaps with
                    // that processing.
                    Task<ListInstanceProfilesResponse> responseTask = CallHelper.RetryCallIfThrottled(_log, _cacheConfiguration, request, apiMethod);
                    do
                    {
                        responseTask.Wait(token);
                        response = responseTask.Result;
                        foreach (InstanceProfile seen in response.InstanceProfiles)
                        {
                            seenIds.Add(seen.InstanceProfileId);
                        }
                        // Paging continues while the response is truncated. The request object is
                        // reused, with only its Marker advanced to the next page.
                        done = !response.IsTruncated;
                        if (!done)
                        {
                            request.Marker = response.Marker;
                            responseTask = CallHelper.RetryCallIfThrottled(_log, _cacheConfiguration, request, apiMethod);
                        }
                        ProcessProfiles(response, newProfiles);
                    }
                    while (!done);

                    foreach (string removedId in _profiles.Keys.Where(k => !seenIds.Contains(k)).ToList())
                    {
                        _profiles.Remove(removedId);
                        _externalList = null;
                    }

                    // The handler is copied to a local before the null check so an unsubscribe on
                    // another thread cannot cause a null call. The event fires only when at least
                    // one profile is new, and it runs while the write lock is still held.
                    EventHandler<IEnumerable<IIamInstanceProfile>> eventHandler = OnCreateInstanceProfile;
                    if (eventHandler != null && newProfiles.Count > 0)
                    {
                        eventHandler(this, newProfiles);
                    }
                    // The cache is marked full only after every page has been read, so a failure
                    // partway through leaves it not fully cached.
                    _fullyCached = true;
                    _lastFullUpdate = DateTimeOffset.UtcNow;
                    return ExternalList;
                }
                catch (AmazonEC2Exception ex)
                {
                    string message = "Error fetching Instance profiles";
                    _log.Error(message, ex);
                    throw new Ec2AddInException(message, ex);
                }
                catch (AggregateException ex)
                {
                    if (!(ex.InnerException is AmazonIdentityManagementServiceException))
                    {
                        throw;
                    }
                    string message = "Error fetching Instance profiles";
                    _log.Error(message, ex.InnerException);
                    throw new Ec2AddInException(message, ex.InnerException);
                }
                finally
                {
                    _readWriteLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Processes the response from the Amazon service, and updates the caches
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="newProfiles">The new profiles.</param>
        private void ProcessProfiles(ListInstanceProfilesResponse response, List<IIamInstanceProfile> newProfiles)
        {
            IamInstanceProfile ifc;

            foreach (InstanceProfile server in response.InstanceProfiles)
            {
                // Existing entries are updated in place, so references already handed out see the
                // refreshed roles.
                if (_profiles.TryGetValue(server.InstanceProfileId, out ifc))
                {
                    ifc.UpdateWith(server);
                }
                else
                {
                    ifc = new IamInstanceProfile(server);
                    _profiles[ifc.InstanceProfileId] = ifc;
                    newProfiles.Add(ifc);
                    // Clearing the snapshot forces ExternalList to include the new profile on its
                    // next read.
                    _externalList = null;
                }
            }
        }

        /// <summary>
        /// Determines whether the cache is full and up to date.
        /// </summary>
        /// <value><c>true</c> if [full valid cache]; otherwise, <c>false</c>.</value>
        private bool FullValidCache
        {
            get
            {
                // The cache is valid only after a complete load and while the configuration does
                // not consider the last full load stale.
                return _fullyCached && !_cacheConfiguration.IsDataStale(_lastFullUpdate);
            }
        }

        #endregion
        #region IIamPermissions Members

        /// <inheritdoc/>
        public Task<IIamInstanceProfile> GetInstanceProfileAsync(string profileId, CancellationToken token)
        {
            return Task.Run<IIamInstanceProfile>(() =>
            {
                IamInstanceProfile profile;
                _readWriteLock.EnterUpgradeableReadLock();
                try
                {
                    // On a cache miss, a full refresh runs before a second lookup. An unknown ID
                    // costs one complete listing per call.
                    if (!_profiles.TryGetValue(profileId, out profile))
                    {
                        DoGetInstanceProfiles(token);
                        _profiles.TryGetValue(profileId, out profile);
                    }
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
                if (profile != null)
                {
                    return profile;
                }
                // This is reached when the profile is still absent after a full refresh.
                throw new Ec2AddInException(string.Format(CultureInfo.InvariantCulture, "Cache inconsistency: Did Not find profile '{0}' in the Cache", profileId));
            });
        }
        #endregion
    }
}
