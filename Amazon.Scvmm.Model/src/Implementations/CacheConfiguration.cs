using System;

using Amazon.Runtime;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;
using Timer = System.Timers.Timer;

namespace Amazon.Scvmm.Model.Implementations
{
    /// <summary>
    /// Implementation of <see cref="Amazon.Scvmm.Model.Interfaces.ICacheConfiguration">ICacheConfiguration</see>.
    /// </summary>
    public class CacheConfiguration : ICacheConfiguration, IDisposable
    {
        private Timer _updateTimer;
        private TimeSpan _staleThreshold;
        private ClientConfig _config;
        private ILogger _log;
        private TimeSpan _autoRefreshInterval;
        public event EventHandler OnCacheRefresh;


        /// <summary>
        /// Create a CacheConfiguration to determine how long data should be cached, when data
        /// is determined to be stale will determine if an API call is made or cached data is returned.
        /// TTL for all data is the same.
        /// </summary>
        /// <param name="log">Instance of <see cref="Amazon.Scvmm.Tools.Utilities.Logging.ILogger">ILogger</see>.</param>
        /// <param name="staleThreshold">TimeSpan to determine the time to live on cached data.</param>
        public CacheConfiguration(ILogger log, TimeSpan staleThreshold) : this(log, staleThreshold, TimeSpan.Zero)
        {
        }

        /// <summary>
        /// Create a CacheConfiguration to determine how long data should be cached, when data
        /// is determined to be stale will determine if an API call is made or cached data is returned.
        /// TTL for all data is the same. Automatic cache refresh can also be configured in this method.
        /// When set, the OnCacheRefresh event should be listened for to get the notifictaion that the cache
        /// is stale and will need to be refreshed.
        /// </summary>
        /// <param name="log">Instance of <see cref="Amazon.Scvmm.Tools.Utilities.Logging.ILogger">ILogger</see>.</param>
        /// <param name="staleThreshold">TimeSpan to determine the time to live on cached data.</param>
        /// <param name="autoRefreshInterval">TimeSpan Defines the interval that the Cache will fire events to cause the cache to automatically refresh.
        /// The cache will be set to Stale and refresh itself when the interval expires. Event handlers are required to be configured to take advantage of this
        /// because the cached properties the cache marked as stale have properties changed notificatoin returning false.</param>
        public CacheConfiguration(ILogger log, TimeSpan staleThreshold, TimeSpan autoRefreshInterval)
        {
            if (log == null) { throw new ArgumentNullException("log"); }

            _staleThreshold = staleThreshold;
            _log = log;
            // Used only to supply the retry settings that ShouldRetryCall passes to the SDK's
            // retry rule.
            _config = new Amazon.EC2.AmazonEC2Config();
            _autoRefreshInterval = autoRefreshInterval;

            // A zero interval turns automatic refresh off and no timer is created; any other value
            // starts the timer at once.
            if (AutomaticRefreshInterval != TimeSpan.Zero)
            {
                // Elapsed runs on a thread-pool thread, so OnCacheRefresh handlers must not assume
                // the UI thread.
                _updateTimer = new Timer(AutomaticRefreshInterval.TotalMilliseconds);
                _updateTimer.Elapsed += OnRefreshInterval;
                _updateTimer.Start();
            }
        }

        private void OnRefreshInterval(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Copied to a local first so a handler removed on another thread between the null
            // check and the call cannot cause a null reference.
            EventHandler handler = this.OnCacheRefresh;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Given a retry count, return the timespan of the next sleep interval that should be used.
        /// This method can be used to return an exponential back-off timeout, be randomized, or some combination.
        /// </summary>
        /// <param name="retryCount">int indicating the number of current retries.</param>
        /// <returns>TimeSpan to sleep the thread.</returns>
        public TimeSpan NextBackoffTimeSpan(int retryCount)
        {
            // Standard exponential backoff.
            double nextTimeSpan = Math.Pow(2, retryCount) * 100;

            // The delay is 100 ms times 2 to the retry count: 0 gives 100 ms, 3 gives 800 ms, 10
            // gives about 102 s. Nothing caps it, so the caller must bound retryCount.
            return TimeSpan.FromMilliseconds(nextTimeSpan);
        }

        /// <summary>
        /// Determine if a the passed DateTimeOffset is considered Stale.
        /// </summary>
        /// <param name="lastPull">DateTimeOffset of the most recent updated time.</param>
        /// <returns>bool True indicating the current time, plus the stale threshold is later
        /// than the passed DateTimeOffset.</returns>
        public bool IsDataStale(DateTimeOffset lastPull)
        {
            // Happy path is current.
            if ((DateTimeOffset.UtcNow - lastPull) <= _staleThreshold)
            {
                // Data exactly at the threshold still counts as fresh. A lastPull of
                // DateTimeOffset.MinValue is always stale, which forces the first load.
                return false;
            }

            // At this point, the cache is stale.
            return true;
        }

        /// <summary>
        /// Determine if the call should be retried given the AmazonException
        /// </summary>
        /// <param name="ex">An AmazonException</param>
        /// <returns>bool indicating if the ex passed was a Throttle exception</returns>
        public bool ShouldRetryCall(AmazonServiceException ex)
        {
            return ShouldRetryCall(ex, 0);
        }

        /// <summary>
        /// Determine if the call should be retried given the number of retries performed thus far, and
        /// the passed AmazonException.
        /// </summary>
        public bool ShouldRetryCall(AmazonServiceException ex, int retries)
        {
            // A null exception never triggers a retry.
            if (ex == null) { return false; }

            // Retry eligibility follows the SDK's rule for the status code and error, using the
            // EC2 client config's retry settings.
            return AbstractWebServiceClient.ShouldRetry(ex.StatusCode, this._config, ex, retries);
        }

        public TimeSpan AutomaticRefreshInterval
        {
            get { return _autoRefreshInterval; }
        }

        /// <summary>
        /// Stops and releases the automatic refresh timer, if one was started.
        /// </summary>
        public void Dispose()
        {
            Timer timer = _updateTimer;
            _updateTimer = null;
            if (timer != null)
            {
                timer.Stop();
                timer.Elapsed -= OnRefreshInterval;
                timer.Dispose();
            }
        }
    }
}
