/*
 * Holds static helpers for SDK calls. RetryCallIfThrottled re-runs an async SDK call after service
 * errors for as long as the cache configuration allows, sleeping between attempts.
 * SDKDateTimeToOffset wraps an SDK DateTime as a DateTimeOffset.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.Scvmm.Model.Interfaces;
using Amazon.Scvmm.Tools.Utilities.Logging;

namespace Amazon.Scvmm.Model
{
    public static class CallHelper
    {
        /// <summary>
        /// The offset comes from dateTime.Kind: a UTC value gets a zero offset, while a local or
        /// unspecified value gets the machine's local offset.
        /// </summary>
        public static DateTimeOffset SDKDateTimeToOffset(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime);
        }

        /// <summary>
        /// Only AmazonServiceException triggers a retry; any other exception from sdkCall
        /// propagates at once. The counter starts at 1, so the first failure asks
        /// ShouldRetryCall(e, 1) and sleeps NextBackoffTimeSpan(1) before the second attempt.
        /// </summary>
        public async static Task<TResponse> RetryCallIfThrottled<TRequest, TResponse>(ILogger log, ICacheConfiguration config, TRequest request, Func<TRequest, Task<TResponse>> sdkCall) where TRequest : AmazonWebServiceRequest where TResponse : AmazonWebServiceResponse
        {
            bool success = false;
            TResponse response = null;
            int attempts = 1;
            do
            {
                try
                {
                    response = await sdkCall(request);

                    success = true;
                }
                catch (AmazonServiceException e)
                {
                    if (config.ShouldRetryCall(e, attempts))
                    {
                        var sleepTime = config.NextBackoffTimeSpan(attempts);
                        // This blocks the calling thread for the whole backoff, not just the async
                        // flow, before the next attempt.
                        Thread.Sleep(sleepTime);
                        attempts++;
                        log.Debug(string.Format("Retrying call after {0} ms", sleepTime.TotalMilliseconds), e);
                    }
                    else
                    {
                        var message = string.Format("Could not retry '{0}' call", request.GetType().ToString());
                        log.Error(message);
                        // Rethrows the original service exception after the retry policy gives up,
                        // so callers still see the SDK error code.
                        throw;
                    }
                }
            }
            while (!success);

            return response;
        }
    }
}
