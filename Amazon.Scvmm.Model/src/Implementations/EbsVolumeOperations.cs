/*
 * Caches EBS volumes for one region and fetches them from EC2 through the client and request
 * factories. Both public readers run on the thread pool, take an upgradeable read lock on
 * _readWriteLock, and on a cache miss call DoGetEbsVolumesAsync. That method upgrades to the write
 * lock on the same thread, calls DescribeVolumes with throttle retries, and merges the results
 * into _volumes. Volumes already cached are updated in place, so objects handed out earlier
 * reflect the new data. ExternalList is the snapshot returned to callers and is rebuilt only after
 * the set of cached ids changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Amazon.EC2;
using Amazon.EC2.Model;
using Amazon.Runtime;
using Amazon.Scvmm.Model.Implementations.Notifications;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Exceptions;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;

namespace Amazon.Scvmm.Model.Implementations
{
    public class EbsVolumeOperations : IEbsVolumeOperations
    {
        /// <summary>
        /// Cache keyed by volume id; each entry is the single EbsVolume object for that id.
        /// </summary>
        private Dictionary<string, EbsVolume> _volumes;
        private List<EbsVolume> _externalList;
        private DateTimeOffset _lastFullUpdate = DateTimeOffset.MinValue;
        private IAmazonClientFactory _clientFactory;
        private IAmazonRequestFactory _requestFactory;
        private RegionEndpoint _regionEndpoint;
        private ILogger _log;
        private bool _fullyCached;
        /// <summary>
        /// Guards _volumes and _externalList. Readers hold the upgradeable read lock so that
        /// DoGetEbsVolumesAsync may enter the write lock from within it; only one thread can hold
        /// the upgradeable lock at a time, so the two readers also exclude each other.
        /// </summary>
        private ReaderWriterLockSlim _readWriteLock = new ReaderWriterLockSlim();
        private ICacheConfiguration _cacheConfig;
        private INotificationRepository _notificationRepository;

        public EbsVolumeOperations(ICacheConfiguration cacheConfiguration, 
            ILogger log, 
            RegionEndpoint regionEndpoint, 
            IAmazonRequestFactory requestFactory, 
            IAmazonClientFactory clientFactory,
            INotificationRepository notificationRepository)
        {
            if (cacheConfiguration == null) { throw new ArgumentNullException("cacheConfiguration"); }
            if (log == null) { throw new ArgumentNullException("log"); }
            if (regionEndpoint == null) { throw new ArgumentNullException("regionEndpoint"); }
            if (requestFactory == null) { throw new ArgumentNullException("requestFactory"); }
            if (clientFactory == null) { throw new ArgumentNullException("clientFactory"); }
            if (notificationRepository == null) { throw new ArgumentNullException("notificationRepository"); }

            _cacheConfig = cacheConfiguration;
            _log = log;
            _regionEndpoint = regionEndpoint;
            _requestFactory = requestFactory;
            _clientFactory = clientFactory;
            _notificationRepository = notificationRepository;

            // Create cache
            _volumes = new Dictionary<string, EbsVolume>();
        }

        /// <summary>
        /// True only when _fullyCached is set and IsDataStale reports that _lastFullUpdate is still
        /// within the stale threshold; otherwise the full read goes to EC2.
        /// </summary>
        private bool FullValidCache 
        {
            get
            {
                return _fullyCached && !_cacheConfig.IsDataStale(_lastFullUpdate);
            }
        }

        public Task<bool> CreateEbsVolumeAsync(IEbsVolume volume, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<bool> AttachEbsVolumeAsync(string instanceId, string volumeId, string device, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<bool> DetachEbsVolumeAsync(string instanceId, string volumeId, string device, bool force, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<bool> DeleteVolumeAsync(string volumeId, CancellationToken token)
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<IEbsVolume>> GetEbsVolumesAsync(CancellationToken token)
        {
            return Task.Run(() =>
            {
                _readWriteLock.EnterUpgradeableReadLock();

                try
                {
                    if (FullValidCache)
                    {
                        return ExternalList;
                    }

                    // Null ids means describe all volumes, which also lets DoGetEbsVolumesAsync
                    // drop cached volumes that are no longer in the response.
                    return DoGetEbsVolumesAsync(null, token);

                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            });
        }

        private IEnumerable<IEbsVolume> DoGetEbsVolumesAsync(List<string> volumeIds, CancellationToken token)
        {
            try
            {
                // Entered while the caller holds the upgradeable read lock, which
                // ReaderWriterLockSlim allows as an upgrade on the same thread.
                _readWriteLock.EnterWriteLock();

                using (var ec2 = _clientFactory.CreateAmazonEC2Client(_regionEndpoint))
                {
                    var request = _requestFactory.CreateDescribeVolumesRequest(volumeIds);

                    Func<DescribeVolumesRequest, Task<DescribeVolumesResponse>> method = r => ec2.DescribeVolumesAsync(r, token);

                    try
                    {
                        // Retries are left to CallHelper, with the cache configuration passed in;
                        // Wait blocks this pool thread and surfaces any failure as an
                        // AggregateException, which is handled below.
                        var task = CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, method);
                        task.Wait();
                        var response = task.Result;

                        // A non-OK status is only logged; any volumes in the response are still
                        // merged.
                        if (response.HttpStatusCode != HttpStatusCode.OK)
                        {
                            _log.WarnFormat("DesribeVolumes returned {0} http code", response.HttpStatusCode);
                        }

                        if (response.Volumes != null)
                        {
                            var container = ServiceLocator.Current.GetInstance<IUnityContainer>();
                            // The region object is resolved by the endpoint's system name, for
                            // example us-east-1, and is shared by every new volume built in this
                            // call.
                            var region = ServiceLocator.Current.GetInstance<IEC2Region>(this._regionEndpoint.SystemName);

                            foreach (var v in response.Volumes)
                            {
                                EbsVolume existing;

                                // Updating the existing object instead of replacing it keeps
                                // references already given to callers current and leaves the
                                // snapshot list valid.
                                if (_volumes.TryGetValue(v.VolumeId, out existing))
                                {
                                    existing.UpdateWith(v);
                                }
                                else
                                {
                                    // null out the external list so it's refreshed on next call
                                    _externalList = null;
                                    // Unity builds the volume with the region and the raw SDK
                                    // volume overridden; other constructor arguments, such as the
                                    // logger, come from the container.
                                    _volumes[v.VolumeId] = container.Resolve<EbsVolume>(
                                                                            new DependencyOverride<IEC2Region>(region),
                                                                            new DependencyOverride<Amazon.EC2.Model.Volume>(v));
                                }
                            }

                            // The full list drops the volumes gone from the account.
                            if (volumeIds == null)
                            {
                                // ToList copies the ids before Remove, since removing from a
                                // dictionary while enumerating its Keys would throw. Example: the
                                // cache holds a, b and c and the response lists a and c, so b is
                                // removed and the snapshot is reset.
                                foreach (string goneId in _volumes.Keys.Except(response.Volumes.Select(v => v.VolumeId)).ToList())
                                {
                                    _volumes.Remove(goneId);
                                    _externalList = null;
                                }
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // NOTE: Only unwrap and use the inner exception in scenarios where you never make
                        // multiple calls. Otherwise, if you make N calls, you could get more than one Task
                        // with an exception, and we only return the first one there. In this scenario, however
                        // we know only one call was made, and we saw an exception, so we unwrap and use the
                        // as the exception.
                        string title = ErrorMessages.EbsVolumeOperations_GetEbsVolumes_Title;
                        _log.Error(title, ex.InnerException);
                        string message = NotificationHelper.GetMessageFromException(ex.InnerException, ErrorMessages.EbsVolumeOperations_GetEbsVolumes_Operation);
                        _notificationRepository.AddNotification(new ErrorNotification(title, message, DateTimeOffset.Now, ex));
                        // The notification keeps the whole AggregateException, while the log and
                        // the thrown Ec2AddInException carry the inner one; the write lock is
                        // still released by the finally block.
                        throw new Ec2AddInException(title, ex.InnerException);
                    }

                    // External list is immutable and will only be updated if _externalList is set null.
                    return ExternalList;
                }
            }
            finally
            {
                _readWriteLock.ExitWriteLock();
            }
        }

        private List<EbsVolume> ExternalList
        {
            get
            {
                // Rebuilt from the dictionary values, whose order is not defined, so callers must
                // not rely on the order of the list.
                if (_externalList == null)
                {
                    // Built lazily from the dictionary and kept until a volume is added, or is
                    // dropped by a full list.
                    _externalList = _volumes.Values.ToList();
                }

                return _externalList;
            }
        }

        public Task<IEnumerable<IEbsVolume>> GetEbsVolumesAsync(IEnumerable<string> volumeIds, System.Threading.CancellationToken token)
        {
            return Task.Run<IEnumerable<IEbsVolume>>(() =>
            {
                List<string> uncachedVolumeIds = new List<string>();
                List<IEbsVolume> cachedVolumes = new List<IEbsVolume>();
                int numVolumesRequested = 0;

                _readWriteLock.EnterUpgradeableReadLock();

                try
                {
                    // Each id in volumeIds is checked once, in order; an id that is repeated in
                    // the input and already cached is added once per occurrence.
                    foreach (string volumeId in volumeIds)
                    {
                        ++numVolumesRequested;

                        // Check if cached
                        EbsVolume ebsVolume = null;
                        if (_volumes.TryGetValue(volumeId, out ebsVolume))
                        {
                            cachedVolumes.Add(ebsVolume);
                        }
                        else
                        {
                            uncachedVolumeIds.Add(volumeId);
                        }
                    }

                    // We have something to do
                    if (uncachedVolumeIds.Count > 0)
                    {
                        // Only the missing ids go to EC2; cached volumes are not refreshed here,
                        // even when stale.
                        var remainingVolumes = DoGetEbsVolumesAsync(uncachedVolumeIds, token);
                        // DoGetEbsVolumesAsync returns the whole cached list, so only the
                        // requested ids are taken from it.
                        cachedVolumes.AddRange(remainingVolumes.Where(v => uncachedVolumeIds.Contains(v.VolumeId)));
                    }

                    // Cached hits come first in request order, followed by the fetched volumes; an
                    // id the response did not return is simply absent from the result. Example:
                    // ids a and x with only a cached gives a, then x after it is fetched.
                    return cachedVolumes;
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            });
        }
    }
}
