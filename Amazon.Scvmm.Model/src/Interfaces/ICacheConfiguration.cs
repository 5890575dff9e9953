/*
 * Sets cache policy: when pulled data is stale, how often to refresh automatically, and whether
 * and how long to back off before retrying a failed AWS call.
 */
using System;
using Amazon.Runtime;

namespace Amazon.Scvmm.Model.Interfaces
{
    public interface ICacheConfiguration
    {
        bool IsDataStale(DateTimeOffset lastPull);
        TimeSpan AutomaticRefreshInterval { get; }
        event EventHandler OnCacheRefresh;
        TimeSpan NextBackoffTimeSpan(int retryCount);
        bool ShouldRetryCall(AmazonServiceException ex);
        bool ShouldRetryCall(AmazonServiceException ex, int retries);
    }
}
