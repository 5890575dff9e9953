namespace Amazon.Scvmm.Model.Implementations
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using Amazon.EC2;
    using Amazon.EC2.Model;
    using Amazon.Runtime;
    using Amazon.Scvmm.Model.Implementations.Notifications;
    using Amazon.Scvmm.Model.Interfaces;
    using Amazon.Scvmm.Tools.Utilities;
    using Amazon.Scvmm.Tools.Utilities.Exceptions;
    using Amazon.Scvmm.Tools.Utilities.Logging;
    using Microsoft.Practices.Unity;
    using Microsoft.Practices.Unity.Utility;
    using Microsoft.Practices.ServiceLocation;

    /// <summary>
    /// Implementation of EC2 Instance Operations
    /// </summary>
    public class EC2InstanceOperations : IEC2InstanceOperations, IRefreshableCache
    {
        private ILogger _log;
        private IAmazonClientFactory _clientFactory;
        private IAmazonRequestFactory _requestFactory;
        private IIamPermissions _iamPermissions;
        private Dictionary<string, EC2Instance> _instances;
        private List<EC2Instance> _externalList;  // Materialized version of instances we cache internally
        private System.Threading.ReaderWriterLockSlim _readWriteLock = new System.Threading.ReaderWriterLockSlim();

        private RegionEndpoint _endpoint;
        private DateTimeOffset _lastFullUpdate = DateTimeOffset.MinValue;
        private bool _fullyCached;
        private ICacheConfiguration _cacheConfig;
        private INotificationRepository _notificationRepository;

        /// <summary>
        /// Initializes a new instance of the EC2InstanceOperations class
        /// </summary>
        /// <param name="cacheConfiguration">Configuration for how we do caching.</param>
        /// <param name="log">Logger for internal logging.</param>
        /// <param name="iamPermissions">IAM permissions.</param>
        /// <param name="regionEndpoint">Current region.</param>
        /// <param name="requestFactory">Factory for making apropriate request for various calls.</param>
        /// <param name="clientFactory">Factory for making clients for various calls.</param>
        /// <param name="notificationRepository">Repository for notifications</param>
        public EC2InstanceOperations(
            ICacheConfiguration cacheConfiguration,
            ILogger log,
            IIamPermissions iamPermissions,
            RegionEndpoint regionEndpoint,
            IAmazonRequestFactory requestFactory,
            IAmazonClientFactory clientFactory,
            INotificationRepository notificationRepository)
            : base()
        {
            if (cacheConfiguration == null)
            {
                throw new ArgumentNullException("cacheConfiguration");
            }

            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            if (iamPermissions == null)
            {
                throw new ArgumentNullException("iamPermissions");
            }

            if (requestFactory == null)
            {
                throw new ArgumentNullException("requestFactory");
            }

            if (clientFactory == null)
            {
                throw new ArgumentNullException("clientFactory");
            }

            if (notificationRepository == null)
            {
                throw new ArgumentNullException("notificationRepository");
            }

            _cacheConfig = cacheConfiguration;
            _log = log;
            _endpoint = regionEndpoint;
            _requestFactory = requestFactory;
            _clientFactory = clientFactory;
            _iamPermissions = iamPermissions;
            _notificationRepository = notificationRepository;
            _instances = new Dictionary<string, EC2Instance>();
        }

        /// <summary>
        /// Called when its time to refresh the cache. 
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Elapsed time event.</param>
        private void OnRefreshInterval(object sender, ElapsedEventArgs e)
        {
            // The periodic refresh runs only once a full list exists, and it blocks the timer
            // thread until the status update ends.
            if (_fullyCached)
            {
                this.UpdateInstanceStatusAsync().Wait();
            }
        }

        /// <summary>
        /// This event is fired each time we have create a new set of EC2Instances
        /// You can attach to the event to get notified of new instances
        /// </summary>
        public event EventHandler<IEnumerable<IEC2Instance>> OnCreateEC2Instance;

        /// <summary>
        /// Takes an exception in and dumps it to log, notification, whatever is appropriate
        /// </summary>
        /// <param name="notify">Do a notification?</param>
        /// <param name="e">Exception we are handling.</param>
        /// <param name="operation">String describing the operation we were doing.</param>
        /// <param name="title">Message from caller.</param>
        /// <param name="formatArgs">Optional format arguments for the title format string</param>
        /// <returns>Ec2AddInException with relevant string substituted in.</returns>
        public Exception HandleException(bool notify, Exception e, string operation, string title, params object[] formatArgs)
        {
            if (formatArgs.Length > 0)
            {
                // The title is formatted only when arguments are given, so a title holding literal
                // braces with no arguments is left as it is.
                title = string.Format(title, formatArgs);
            }

            AmazonServiceException ase;
            // For an AggregateException only the first inner exception is checked for a service
            // error, so its error code and message are used.
            if (e as AggregateException != null)
            {
                ase = e.InnerException as AmazonServiceException;
            }
            else
            {
                ase = e as AmazonServiceException;
            }

            string errorMessage = title;
            if (ase != null)
            {
                errorMessage = NotificationHelper.GetMessageFromException(ase, operation);
                _log.Error(string.Format("{0}: {1}", ase.ErrorCode, title), e);
            }
            else
            {
                _log.Error(title, e);
            }

            if (notify)
            {
                // With notify set to false the error is only logged; the returned exception is for
                // the caller to throw.
                _notificationRepository.AddNotification(
                    new ErrorNotification(title, errorMessage, DateTimeOffset.Now, e));
            }

            return new Ec2AddInException(title, e);
        }

        #region Internal Helpers
        /// <summary>
        /// Gets a value indicating whether we have all EC2 instances cached and we are not stale
        /// </summary>
        private bool FullValidCache
        {
            get { return _fullyCached && !_cacheConfig.IsDataStale(_lastFullUpdate); }
        }

        private List<string> ValidateInstanceIds(IEnumerable<string> instanceIds)
        {
            // Null and empty id lists are both rejected before any client is created. The input is
            // copied to a list so that a lazy sequence is enumerated only once.
            if (instanceIds == null)
            {
                throw new ArgumentNullException("instanceIds");
            }

            List<string> idList = new List<string>(instanceIds);
            if (idList.Count == 0)
            {
                throw new ArgumentException("Must send one or more Instance Ids", "instanceIds");
            }

            return idList;
        }

        private void UpdateStates(IEnumerable<InstanceStateChange> stateChanges)
        {
            // A read lock is enough here: the dictionary itself is not changed, only fields on
            // cached instances and the _fullyCached flag. Several readers may therefore update
            // instances at once.
            _readWriteLock.EnterReadLock();
            try
            {
                bool doReload = false;
                foreach (InstanceStateChange state in stateChanges)
                {
                    EC2Instance ec2Instance;
                    if (_instances.TryGetValue(state.InstanceId, out ec2Instance))
                    {
                        ec2Instance.State = state.CurrentState;
                    }
                    else
                    {
                        // A state change for an id that is not cached means the cache no longer
                        // holds every instance, so _fullyCached is cleared; the next
                        // GetAllEC2InstancesAsync then does a full fetch.
                        doReload = true;
                    }
                }

                if (doReload)
                {
                    _fullyCached = false;
                }
            }
            finally
            {
                _readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Tries to fetch and update Instances from API
        /// </summary>
        /// <param name="reservations">Incoming reservations - we parse this to find instances and update.</param>
        /// <param name="newInstances">Instances that were completely new and not in our cache before</param>
        /// <param name="foundInstances">Instances that were passed in (by id) to search for.</param>
        private void ProcessReservations(List<Reservation> reservations, List<EC2Instance> newInstances, List<EC2Instance> foundInstances)
        {
            if (reservations != null)
            {
                // Resolved once per call rather than per instance; the region is keyed by the
                // endpoint's SystemName.
                IUnityContainer container = ServiceLocator.Current.GetInstance<IUnityContainer>();
                IEC2Region region = ServiceLocator.Current.GetInstance<IEC2Region>(_endpoint.SystemName);

                foreach (Reservation res in reservations)
                {
                    if (res.Instances != null)
                    {
                        foreach (Instance i in res.Instances)
                        {
                            EC2Instance ec2Instance;
                            if (_instances.TryGetValue(i.InstanceId, out ec2Instance))
                            {
                                ec2Instance.UpdateWith(i);
                            }
                            else
                            {
                                // New instances are built through the container with the region
                                // and the SDK Instance supplied as overrides, so each EC2Instance
                                // is bound to this region's IEC2Region.
                                ec2Instance =
                                    container
                                        .Resolve<EC2Instance>(
                                            new DependencyOverride<IEC2Region>(region),
                                            new DependencyOverride<Instance>(i));
                                _instances[i.InstanceId] = ec2Instance;
                                newInstances.Add(ec2Instance);

                                // If we added a new instance, we need to clear the external list cache
                                _externalList = null;
                            }

                            // Add to list of fetch results if neccisary
                            if (foundInstances != null)
                            {
                                foundInstances.Add(ec2Instance);
                            }
                        }
                    }
                    else
                    {
                         _log.Info(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Reservation {0} had no instances", res.ReservationId));
                    }
                }
            }
            else
            {
                _log.Info("DescribeInstancesResponse was null");
            }
        }

        /// <summary>
        /// Checks the state of the instance.
        /// </summary>
        /// <param name="instanceStates">List of instance states</param>
        /// <param name="invalidStates">States that are NOT valid</param>
        /// <returns>True if the operation is valid.</returns>
        private bool CanPerformOperation(IEnumerable<string> instanceStates, IEnumerable<string> invalidStates)
        {
            bool result = true;
            // An empty state list is treated as not allowed, as is any null or empty state.
            if (instanceStates.Any())
            {
                foreach (string state in instanceStates)
                {
                    if (string.IsNullOrEmpty(state) || invalidStates.Contains(state))
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }

            return result;
        }
        #endregion

        #region Public API

        /// <summary>
        /// Gets all EC2 instances in this account using cache if possible.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of instances</returns>
        public Task<IEnumerable<IEC2Instance>> GetAllEC2InstancesAsync(CancellationToken cancellationToken)
        {
            return Task.Run<IEnumerable<IEC2Instance>>(() =>
            {
                DateTimeOffset start = DateTimeOffset.Now;
                _log.DebugFormat("GetAllEC2InstancesAsync: Aquiring Lock at {0}", start);
                // An upgradeable read lock lets only one caller at a time decide whether to fetch,
                // so two callers never both fetch the full list. Plain readers can still run
                // alongside it.
                _readWriteLock.EnterUpgradeableReadLock();
                try
                {
                    if (FullValidCache)
                    {
                        _log.DebugFormat("GetAllEC2InstancesAsync: Cached Instances took {0}", DateTimeOffset.Now - start);
                        // Callers get the shared materialized list, not the dictionary, so
                        // enumerating it is not affected by later additions, which replace the
                        // list rather than change it.
                        return ExternalList;
                    }

                    var list = DoGetEC2InstancesAsync(null, cancellationToken);
                    _log.DebugFormat("GetAllEC2InstancesAsync: Fetch of {0} instances took {1}", _instances.Count, DateTimeOffset.Now - start);
                    return list;
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }
            });
        }

        /// <summary>
        /// A list copy of instances to avoid enumeration exceptions
        /// </summary>
        private List<EC2Instance> ExternalList
        {
            get
            {
                // The list is rebuilt lazily from the dictionary values. Callers must hold the
                // lock, because ProcessReservations clears it under the write lock.
                if (_externalList == null)
                {
                    _externalList = _instances.Values.ToList();
                }
                return _externalList;
            }
        }

        /// <summary>
        /// Gets all EC2 instances in a specified region using cache if possible.
        /// </summary>
        /// <param name="instanceIds">Instance ids to look for. Null for all.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of instances</returns>
        private IEnumerable<EC2Instance> DoGetEC2InstancesAsync(List<string> instanceIds, CancellationToken cancellationToken)
        {
            using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
            {
                // Reading into a full lock because we might need to write to the cache and too lazy to request upgrade
                _readWriteLock.EnterWriteLock();
                try
                {
                    Func<DescribeInstancesRequest, Task<DescribeInstancesResponse>> requestCall = (DescribeInstancesRequest request) =>
                    {
                        return ec2.DescribeInstancesAsync(request, cancellationToken);
                    };

                    var allInstances = new List<EC2Instance>();

                    List<EC2Instance> foundInstances = null;
                    if (instanceIds != null && instanceIds.Count > 0)
                    {
                        foundInstances = new List<EC2Instance>(instanceIds.Count);
                    }

                    DescribeInstancesResponse resp = null;
                    string nextToken = null;
                    var task =
                        CallHelper.RetryCallIfThrottled(
                            _log,
                            _cacheConfig,
                            _requestFactory.CreateDescribeInstancesRequest(instanceIds, nextToken),
                            requestCall);

                    do
                    {
                        // The first page request is started before the loop; each pass waits for
                        // it, then starts the next page request before processing the current one,
                        // so fetching and cache updates overlap. A null NextToken marks the last
                        // page.
                        task.Wait();
                        resp = task.Result;
                        nextToken = resp.NextToken;

                        if (nextToken != null)
                        {
                            task =
                                CallHelper.RetryCallIfThrottled(
                                    _log,
                                    _cacheConfig,
                                    _requestFactory.CreateDescribeInstancesRequest(instanceIds, nextToken),
                                    requestCall);
                        }

                        // Instances found on every page are collected into allInstances only when
                        // they were new to the cache, so the OnCreateEC2Instance handler below
                        // receives new instances only, never ones already cached.
                        ProcessReservations(resp.Reservations, allInstances, foundInstances);
                    }
                    while (nextToken != null);

                    // Notify listeners about newly created instances
                    var handler = OnCreateEC2Instance;
                    // The handler runs while the write lock is still held, so a listener that
                    // tries to take the lock from another thread and waits on it will deadlock.
                    if (handler != null && allInstances.Count > 0)
                    {
                        handler(this, allInstances);
                    }

                    // If we are fetching all, we are now fully cached.
                    if (instanceIds == null)
                    {
                        _fullyCached = true;
                        // The stamp is UTC here, and FullValidCache passes it to IsDataStale to
                        // decide when the whole list must be fetched again.
                        _lastFullUpdate = DateTimeOffset.UtcNow;

                        return ExternalList;
                    }

                    // Return gathered list
                    return foundInstances;
                }
                catch (AggregateException ex)
                {
                    throw HandleException(
                        true,
                        ex,
                        ErrorMessages.Ec2InstanceOperations_DoFetchInstancesOperation,
                        ErrorMessages.Ec2InstanceOperations_DoFetchInstancesTitle,
                        _endpoint.DisplayName);
                }
                finally
                {
                    _readWriteLock.ExitWriteLock();
                }
            }
        }

        /// <summary>
        /// Gets a EC2 Instances in a specified region using cache if possible.
        /// </summary>
        /// <param name="instanceId">Instance ids to look for.</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>Instance with the passed in Id; throws if no such instance is found.</returns>
        public Task<IEC2Instance> GetEC2InstanceAsync(string instanceId, CancellationToken cancellationToken)
        {
            // Wrapped in a task so that it throws its exceptions outside of the call
            return Task.Run<IEC2Instance>(() =>
            {
                // Fetch
                IEnumerable<EC2Instance> result = null;
                EC2Instance foundInstance = null;
                _readWriteLock.EnterUpgradeableReadLock();
                try
                {
                    // A cache hit is returned without any API call, even if the cached data is
                    // stale.
                    if (!_instances.TryGetValue(instanceId, out foundInstance))
                    {
                        // If we didn't have a cache, get instance data and try to get it again.
                        var ids = new List<string>();
                        ids.Add(instanceId);
                        result = DoGetEC2InstancesAsync(ids, cancellationToken);
                        // An unknown id triggers a fetch for that single id; if the API returns
                        // nothing, foundInstance stays null and the exception below is thrown.
                        foundInstance = result.FirstOrDefault();
                    }
                }
                finally
                {
                    _readWriteLock.ExitUpgradeableReadLock();
                }

                // If we found something in the cached list - use it 
                if (foundInstance != null)
                {
                    return foundInstance;
                }

                // If we made a second trip to the API and found nothing - throw
                throw new Ec2AddInException(string.Format("Cache inconsistency: Did Not find Instance '{0}' in the Cache", instanceId));
            });
        }

        /// <summary>
        /// Start a list of EC2 instances
        /// </summary>
        /// <param name="instanceIds">Instance Ids to start</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>A list of instance state change objects</returns>
        public async Task<IEnumerable<InstanceStateChange>> StartEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken)
        {
            List<string> idList = ValidateInstanceIds(instanceIds);

            IEnumerable<InstanceStateChange> instanceStateChanges = null;
            using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
            {
                try
                {
                    var request = _requestFactory.CreateStartInstancesRequest(idList);
                    StartInstancesResponse response = await CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, (r) => ec2.StartInstancesAsync(r, cancellationToken));
                    instanceStateChanges = response.StartingInstances;
                    // A response other than 200 leaves the cache as it is but still returns the
                    // state changes; only a 200 response updates the cached states.
                    if (response.HttpStatusCode != HttpStatusCode.OK)
                    {
                        _log.WarnFormat("StartEC2Instance returned {0} http code", response.HttpStatusCode);
                    }
                    else
                    {
                        UpdateStates(instanceStateChanges);
                    }
                }
                catch (AmazonEC2Exception e)
                {
                    throw HandleException(
                        true,
                        e,
                        ErrorMessages.Ec2InstanceOperations_StartOperation,
                        ErrorMessages.Ec2InstanceOperations_StartTitle);
                }
            }

            return instanceStateChanges;
        }

        /// <summary>
        /// Stop a list of EC2 instances
        /// </summary>
        /// <param name="instanceIds">Instance Ids to stop</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>A list of instance state change objects</returns>
        public async Task<IEnumerable<InstanceStateChange>> StopEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken)
        {
            List<string> idList = ValidateInstanceIds(instanceIds);

            IEnumerable<InstanceStateChange> instanceStateChanges = null;
            using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
            {
                try
                {
                    var request = _requestFactory.CreateStopInstancesRequest(idList, false);
                    StopInstancesResponse response = await CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, (r) => ec2.StopInstancesAsync(r, cancellationToken));
                    instanceStateChanges = response.StoppingInstances;
                    if (response.HttpStatusCode != HttpStatusCode.OK)
                    {
                        _log.WarnFormat("StoptEC2Instance returned {0} http code", response.HttpStatusCode);
                    }
                    else
                    {
                        UpdateStates(instanceStateChanges);
                    }
                }
                catch (AmazonEC2Exception e)
                {
                    throw HandleException(
                        true,
                        e,
                        ErrorMessages.Ec2InstanceOperations_StopOperation,
                        ErrorMessages.Ec2InstanceOperations_StopTitle);
                }
            }

            return instanceStateChanges;
        }

        /// <summary>
        /// Reboot a list of EC2 instances
        /// </summary>
        /// <param name="instanceIds">Instance Ids to reboot</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>HTTP Response code.</returns>
        public async Task<HttpStatusCode> RebootEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken)
        {
            List<string> idList = ValidateInstanceIds(instanceIds);
            HttpStatusCode code;
            using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
            {
                try
                {
                    var request = _requestFactory.CreateRebootInstancesRequest(idList);
                    RebootInstancesResponse response = await CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, (r) => ec2.RebootInstancesAsync(r, cancellationToken));
                    code = response.HttpStatusCode;
                    // Reboot returns no state changes, so the cache is never updated here; the
                    // status refresh picks up any change.
                    if (code != HttpStatusCode.OK)
                    {
                        _log.WarnFormat("RebootEC2Instance returned {0} http code", code);
                    }
                }
                catch (AmazonEC2Exception e)
                {
                    throw HandleException(
                        true,
                        e,
                        ErrorMessages.Ec2InstanceOperations_RebootOperation,
                        ErrorMessages.Ec2InstanceOperations_RebootTitle);
                }
            }

            return code;
        }

        /// <summary>
        /// Terminates EC2 Instances
        /// </summary>
        /// <param name="instanceIds">Instance Ids</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of state changes</returns>
        public async Task<IEnumerable<InstanceStateChange>> TerminateEC2InstancesAsync(IEnumerable<string> instanceIds, CancellationToken cancellationToken)
        {
            List<string> idList = ValidateInstanceIds(instanceIds);

            IEnumerable<InstanceStateChange> instanceStateChanges = null;
            using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
            {
                try
                {
                    var request = _requestFactory.CreateTerminateInstancesRequest(idList);
                    TerminateInstancesResponse response = await CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, (r) => ec2.TerminateInstancesAsync(r, cancellationToken));
                    instanceStateChanges = response.TerminatingInstances;
                    if (response.HttpStatusCode != HttpStatusCode.OK)
                    {
                        _log.WarnFormat("StoptEC2Instance returned {0} http code", response.HttpStatusCode);
                    }
                    else
                    {
                        UpdateStates(instanceStateChanges);
                    }
                }
                catch (AmazonEC2Exception e)
                {
                    throw HandleException(
                        true,
                        e,
                        ErrorMessages.Ec2InstanceOperations_TerminateOperation,
                        ErrorMessages.Ec2InstanceOperations_TerminateTitle);
                }
            }

            return instanceStateChanges;
        }

        /// <summary>
        /// Creates a specific amount of instances with the instance type passed in.
        /// </summary>
        /// <param name="instanceConfiguration">Instance configuration to create like type, elastic ip, etc.</param>
        /// <param name="amount">Amount of Instances to create</param>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>List of create instances</returns>
        public Task<IEnumerable<IEC2Instance>> CreateEC2InstancesAsync(IEC2Instance instanceConfiguration, int amount, CancellationToken cancellationToken)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// validates a list of instances can be started
        /// </summary>
        /// <param name="instanceIds">instance ids to check</param>
        /// <returns>A value indicating the operation is valid.</returns>
        public bool CanStart(IEnumerable<string> instanceIds)
        {
            List<Func<EC2Instance, bool>> instanceChecks = new List<Func<EC2Instance, bool>>()
            {
                i => i.State.Name != InstanceStateName.Terminated,
                i => i.State.Name != InstanceStateName.ShuttingDown,
                i => i.State.Name != InstanceStateName.Stopping,
            };

            Func<EC2Instance, bool> singleInstanceCheck = i => i.CanStart;

            return InstancesPassChecks(instanceIds, instanceChecks, singleInstanceCheck);
        }

        /// <summary>
        /// Function to check an instance against a list of boolean functions
        /// </summary>
        /// <param name="ids">Instance Ids to check</param>
        /// <param name="instanceChecks">List of bool functions to run for each instance</param>
        /// <param name="singleCheck">Function to use for a check if only one instance is selected</param>
        /// <returns>Truue if all instances pass all the checks</returns>
        private bool InstancesPassChecks(IEnumerable<string> ids, List<Func<EC2Instance, bool>> instanceChecks, Func<EC2Instance, bool> singleCheck)
        {
            // The single-instance check decides the result only when exactly one id is passed.
            // With several ids, only the shared checks apply, so for example two stopped instances
            // pass CanStart, while one passes only if its CanStart is true.
            bool singleCheckResult = false;
            int instanceCount = 0;
            List<EC2Instance> instances;
            // Any id missing from the cache, or an empty id list, makes the action not allowed,
            // without asking the API.
            if (TryGetInstancesFromCache(ids, out instances))
            {
                foreach (EC2Instance instance in instances)
                {
                    if (instanceCount == 0)
                    {
                        singleCheckResult = singleCheck(instance);
                    }

                    instanceCount++;
                    foreach (var check in instanceChecks)
                    {
                        if (!check(instance))
                        {
                            // The first failing check ends the loop, so later instances are not
                            // checked.
                            return false;
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            if (instanceCount == 1)
            {
                return singleCheckResult;
            }
            else
            {
                return true;
            }
        }

        private bool TryGetInstancesFromCache(IEnumerable<string> ids, out List<EC2Instance> instances)
        {
            // The lock is taken before the list is created; the out list is always set, even when
            // false is returned.
            _readWriteLock.EnterReadLock();
            instances = new List<EC2Instance>();
            try
            {
                EC2Instance i;
                foreach (string id in ids)
                {
                    if (_instances.TryGetValue(id, out i))
                    {
                        instances.Add(i);
                    }
                    else
                    {
                        _log.InfoFormat("Instance {0} not found in cache", id);
                        // Returning from inside try still runs the finally block, so the read lock
                        // is always released.
                        return false;
                    }
                }
            }
            finally
            {
                _readWriteLock.ExitReadLock();
            }

            return instances.Count > 0;
        }

        /// <summary>
        /// validates a list of instances can be stopped
        /// </summary>
        /// <param name="instanceIds">instance ids to check</param>
        /// <returns>A value indicating the operation is valid.</returns>
        public bool CanStop(IEnumerable<string> instanceIds)
        {
            List<Func<EC2Instance, bool>> instanceChecks = new List<Func<EC2Instance, bool>>()
            {
                i => i.State.Name != InstanceStateName.Terminated,
                i => i.State.Name != InstanceStateName.ShuttingDown,
                i => i.RootDeviceType != DeviceType.InstanceStore
            };

            Func<EC2Instance, bool> singleInstanceCheck = i => i.CanStop;

            return InstancesPassChecks(instanceIds, instanceChecks, singleInstanceCheck);
        }

        /// <summary>
        /// validates a list of instances can be terminated
        /// </summary>
        /// <param name="instanceIds">instance ids to check</param>
        /// <returns>A value indicating the operation is valid.</returns>
        public bool CanTerminate(IEnumerable<string> instanceIds)
        {
            // Terminate has no shared checks, so with several instances it is always allowed once
            // all are cached.
            List<Func<EC2Instance, bool>> instanceChecks = new List<Func<EC2Instance, bool>>();
            Func<EC2Instance, bool> singleInstanceCheck = i => i.CanTerminate;

            return InstancesPassChecks(instanceIds, instanceChecks, singleInstanceCheck);
        }

        /// <summary>
        /// validates a list of instances can be rebooted
        /// </summary>
        /// <param name="instanceIds">instance ids to check</param>
        /// <returns>A value indicating the operation is valid.</returns>
        public bool CanReboot(IEnumerable<string> instanceIds)
        {
            List<Func<EC2Instance, bool>> instanceChecks = new List<Func<EC2Instance, bool>>()
            {
                i => i.State.Name != InstanceStateName.Terminated,
                i => i.State.Name != InstanceStateName.ShuttingDown,
                i => i.State.Name != InstanceStateName.Stopping,
                i => i.State.Name != InstanceStateName.Stopped
            };

            Func<EC2Instance, bool> singleInstanceCheck = i => i.CanReboot;

            return InstancesPassChecks(instanceIds, instanceChecks, singleInstanceCheck);
        }

        /// <summary>
        /// Takes the RSA key for the current Name/Value Key pair and decrypts the password for the instance
        /// </summary>
        /// <param name="instanceId">Id of instance</param>
        /// <param name="rsaKey">Key</param>
        /// <returns>Decrypted password</returns>
        public async Task<string> GetPasswordAsync(string instanceId, string rsaKey, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                throw new ArgumentNullException("instanceId");
            }

            if (string.IsNullOrEmpty(rsaKey))
            {
                throw new ArgumentNullException("rsaKey");
            }

            using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
            {
                GetPasswordDataResponse resp = null;
                try
                {
                    var request = _requestFactory.CreateGetPasswordDataRequest(instanceId);
                    Func<GetPasswordDataRequest, Task<GetPasswordDataResponse>> requestCall = (GetPasswordDataRequest r) =>
                    {
                        return ec2.GetPasswordDataAsync(r);
                    };
                    resp = await CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, requestCall);
                }
                catch (AmazonEC2Exception e)
                {
                    // Password fetch errors are logged but raise no notification.
                    throw HandleException(false, e, null, "Error fetching password for instance {0}", instanceId);
                }

                if (resp.PasswordData != null)
                {
                    try
                    {
                        // Only AmazonEC2Exception is mapped to DecryptionException; other errors
                        // from decryption, such as a malformed key, pass through as they are.
                        return resp.GetDecryptedPassword(rsaKey);
                    }
                    catch (AmazonEC2Exception e)
                    {
                        string message = "Error decrypting password";
                        _log.Error(message, e);
                        throw new DecryptionException(message, e);
                    }
                }

                // Reached when the response has no password data. HandleException is given a null
                // exception, so only the title is logged.
                throw HandleException(false, null, null, "Password data for instance {0} is null.", instanceId);
            }
        }
        #endregion

        /// <summary>
        /// Updates in the background the instance status which is not exposed via the API
        /// </summary>
        /// <returns>Task after we have updated all instances</returns>
        public Task UpdateInstanceStatusAsync()
        {
            return this.UpdateInstanceStatusAsync(null);
        }

        /// <summary>
        /// Updates in the background the instance status which is not exposed via the API
        /// </summary>
        /// <param name="instanceIds">Specific instance ids to update, all if null is passed in.</param>
        /// <returns>Task after we have updated all instances</returns>
        public Task UpdateInstanceStatusAsync(List<string> instanceIds)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Get instance status for freshness IE, we not in your face if things are bad
                    List<string> missingInstanceIds = new List<string>();
                    using (var ec2 = _clientFactory.CreateAmazonEC2Client(_endpoint))
                    {
                        // With null ids the request covers all instances; paging reuses the same
                        // request object and only changes its NextToken.
                        var request = _requestFactory.CreateDescribeInstanceStatusRequest(instanceIds);

                        Func<DescribeInstanceStatusRequest, Task<DescribeInstanceStatusResponse>> requestCall = (DescribeInstanceStatusRequest r) =>
                        {
                            return ec2.DescribeInstanceStatusAsync(r, CancellationToken.None);
                        };
                        var task = CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, requestCall);

                        DescribeInstanceStatusResponse resp = null;
                        string nextToken = null;
                        do
                        {
                            task.Wait();
                            resp = task.Result;
                            nextToken = resp.NextToken;

                            if (nextToken != null)
                            {
                                request.NextToken = nextToken;
                                task = CallHelper.RetryCallIfThrottled(_log, _cacheConfig, request, requestCall);
                            }

                            // Status updates only touch instances already cached; ids seen in
                            // statuses but not cached are collected and fetched in full
                            // afterwards, so instances never appear with only their status filled
                            // in.
                            ProcessStatusUpdates(resp.InstanceStatuses, missingInstanceIds);
                        }
                        while (nextToken != null);

                        if (missingInstanceIds.Count > 0)
                        {
                            // Changed: 3/18/2014 - We only need to update status most of the time, not all the other bits about instances
                            //   If we see a status for an instance id that we don't have information on yet (other than id) then we need to run
                            //   a full update. We don't want instances to just show up half baked.
                            // If we need to update some instances, fetch entire instance state from API
                            DoGetEC2InstancesAsync(missingInstanceIds, CancellationToken.None);
                        }
                    }
                }
                catch (Exception exc) when (exc is AmazonServiceException || exc is AggregateException)
                {
                    throw this.HandleException(
                        true,
                        exc,
                        null,
                        "Error fetching instance status checks for region {0}",
                        _endpoint.DisplayName);
                }
            });
        }

        /// <summary>
        /// Updates our cache wth the latest status checks for our cached instances. Instances that are updated have their state updated as well.
        /// </summary>
        /// <param name="statuses">Status updates that stem from DescribeInstanceStatus</param>
        /// <param name="extraIds">IDs in the status updates that we don't have information for (yet)</param>
        private void ProcessStatusUpdates(List<InstanceStatus> statuses, List<string> extraIds)
        {
            // A read lock guards the lookups; the status fields on cached instances are changed
            // under it, as in UpdateStates.
            _readWriteLock.EnterReadLock();
            try
            {
                      foreach (InstanceStatus status in statuses)
                      {
                          EC2Instance instance;
                          if (_instances.TryGetValue(status.InstanceId, out instance))
                          {
                              instance.State = status.InstanceState;
                              // Status and SystemStatus are read without null checks, so the
                              // response must carry both summaries for every instance.
                              instance.Status = status.Status.Status;
                              instance.SystemStatus = status.SystemStatus.Status;
                              instance.UpdateScheduledEvents(
                                  status
                                  .Events
                                  .Select(
                                      sdkEvent => new InstanceScheduledEvent(sdkEvent)));
                          }
                          else
                          {
                              extraIds.Add(status.InstanceId);
                          }
                      }
                  }
                  finally
                  {
                      _readWriteLock.ExitReadLock();
                  }
        }

        public void OnCacheRefresh()
        {
            // The returned task is not awaited, so errors are not seen by the caller;
            // HandleException still logs them and raises a notification.
            this.UpdateInstanceStatusAsync();
        }
    }
}
