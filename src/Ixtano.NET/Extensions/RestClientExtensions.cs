/*
 * Wraps RestSharp's synchronous execution with timing, Serilog logging, Polly retries and
 * LazyCache caching. The two Execute overloads time the call and turn any thrown exception into a
 * response that carries it. They then pass the result to ExecuteToLog from a finally block.
 * SafeExecute repeats Execute under a fixed-delay retry policy. CachedExecute stores the result
 * under a key and removes it when the response is unsuccessful. With a logger, CachedExecute calls
 * Execute; without one, it calls RestSharp directly.
 */
using LazyCache;
using Polly;
using RestSharp;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Clients.Ixtano.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Builds anonymous request and response snapshots and writes one entry: Error for a null,
        /// failed or exception-bearing response, Information otherwise. Exceptions raised while
        /// building the entry are caught below and logged, not propagated to Execute. One example
        /// is ToDictionary throwing when two parameters share a name.
        /// </summary>
        private static void ExecuteToLog(RestClient client, RestRequest request, RestResponse response, ILogger logger, Stopwatch stopwatch)
        {
            try
            {
                var urlQueryParams = request.Parameters?.Where(i => i.Type == ParameterType.GetOrPost).ToDictionary(item => item.Name, item => item.Value);
                // Header values are replaced with "***" so only header names reach the log.
                var headers = request.Parameters?.Where(i => i.Type == ParameterType.HttpHeader).ToDictionary(item => item.Name, item => (object)"***");
                // Only the first body parameter's value is kept; with none, FirstOrDefault yields
                // a default pair whose Value is null.
                var body = request.Parameters?.Where(i => i.Type == ParameterType.RequestBody).ToDictionary(item => item.Name, item => item.Value)
                    .FirstOrDefault().Value;

                var requestLog = new
                {
                    Resource = request.Resource,
                    Urlqueryparams = urlQueryParams,
                    Bodyparams = headers,
                    Body = body,
                };

                var responseLog = new
                {
                    Elapsed = stopwatch.Elapsed,
                    StatusCode = response?.StatusCode,
                    Content = response?.Content,
                    ErrorMessage = response?.ErrorMessage,
                    Url = response?.ResponseUri,
                };

                if (response == null)
                {
                    logger?.Error("{Method} {AbsolutePath} failed.", request.Method, client.BuildUri(request).AbsolutePath);
                    return;
                }

                // Error
                if (response.ErrorException != null || response.IsSuccessful == false)
                {

                    // Exact type match: a TaskCanceledException is logged as a timeout without the
                    // snapshots, while subclasses of it fall through to the detailed entry.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                    {
                        logger.Error("{Method} {AbsolutePath} failed: Response timed out.", request.Method, client.BuildUri(request).AbsolutePath);
                    }
                    else
                    {
                        logger.Error(response.ErrorException,
                            "{Method} {AbsolutePath} failed.\n{@Request}\n{@Response}",
                            request.Method,
                            client.BuildUri(request).AbsolutePath,
                            requestLog,
                            responseLog);
                    }
                }
                // Success
                else
                {
                    // Log info
                    logger?.Information(response.ErrorException,
                        "{Method} {AbsolutePath}\n{@Request}\n{@Response}",
                        request.Method,
                        client.BuildUri(request).AbsolutePath,
                        requestLog,
                        responseLog);
                }

            }
            catch (Exception ex)
            {
                logger?.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// A thrown exception is returned, not rethrown, as a response with ErrorException set and
        /// StatusCode left at 0, which is what SafeExecute retries on. A null client or request
        /// throws before timing or logging starts.
        /// </summary>
        public static RestResponse<T> Execute<T>(this RestClient client,
            RestRequest request,
            ILogger logger)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (request == null) throw new ArgumentNullException(nameof(request));

            RestResponse<T> response = null;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                // Assigning inside the return lets the finally block log the very response being
                // returned.
                return response = RestClientSyncExtensions.Execute<T>(client, request);
            }
            catch (Exception ex)
            {
                return response = new RestResponse<T>() { ErrorException = ex, ErrorMessage = ex.Message };
            }
            finally
            {
                // Stopping first keeps logging time out of the recorded Elapsed.
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        /// <summary>
        /// Untyped twin of Execute&lt;T&gt;, passing the request's own Method through to RestSharp.
        /// </summary>
        public static RestResponse Execute(
            this RestClient client,
            RestRequest request,
            ILogger logger)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (request == null) throw new ArgumentNullException(nameof(request));

            RestResponse response = null;
            var stopwatch = Stopwatch.StartNew();
            try
            {
                return response = RestClientSyncExtensions.Execute(client, request, request.Method);
            }
            catch (Exception ex)
            {
                return response = new RestResponse() { ErrorException = ex, ErrorMessage = ex.Message };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }


        /// <summary>
        /// Retries while StatusCode is 0 or ErrorException is set, waiting sleepSeconds each time.
        /// WaitAndRetry counts retries, not attempts: with the defaults 5 and 1 there are at most 6
        /// calls and about 5 seconds of waiting. After the last retry, the final response is
        /// returned rather than thrown. The retry callback dereferences logger, so a null logger
        /// throws at the first retry.
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client,
            RestRequest request,
            ILogger logger,
            int retryCount = 5,
            int sleepSeconds = 1) where T : class
        {
            if (client == null) throw new ArgumentNullException(nameof(client));

            return Policy.HandleResult<RestResponse<T>>(item => item.StatusCode == 0)
                .OrResult(item => item.ErrorException != null)
                        .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds),
                (restResponse, timeSpan, retryNumber, context) => { logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}", restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content); })
                        .Execute(() => Execute<T>(client, request, logger));
        }

        /// <summary>
        /// Only StatusCode 0 triggers another attempt here; a response with an ErrorException and a
        /// nonzero status returns at once.
        /// </summary>
        public static RestResponse SafeExecute(this RestClient client,
            RestRequest request,
            ILogger logger,
            int retryCount = 5,
            int sleepSeconds = 1)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));

            return Policy.HandleResult<RestResponse>(item => item.StatusCode == 0)
            .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds),
                (restResponse, timeSpan, retryNumber, context) => { logger.Information("Request failed. HttpStatusCode={StatusCode}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. Uri={ResponseUri}; RequestResponse={Content}", restResponse.Result.StatusCode, timeSpan, retryNumber, restResponse.Result.ResponseUri, restResponse.Result.Content); })
            .Execute(() => Execute(client, request, logger));
        }

        /// <summary>
        /// Without a logger, exceptions from RestSharp propagate instead of becoming a response. An
        /// unsuccessful response is removed after GetOrAdd returns it, so the next call with that
        /// key executes again.
        /// </summary>
        public static RestResponse<T> CachedExecute<T>(this RestClient client,
            RestRequest request,
            ILogger logger,
            IAppCache appCache,
            string key = null,
            TimeSpan? expires = null) where T : class
        {
            if (client == null) throw new ArgumentNullException(nameof(client));

            // The default key is the resource plus the parameter values' hash codes summed as
            // long. For resource "menu" with hashes 10 and -3, the key is "menu-7".
            var cacheKey = key ?? $"{request.Resource}-{request.Parameters?.Sum(item => (long)item.Value.GetHashCode())}";

            RestResponse<T> response = null;
            // Without expires, LazyCache's default policy applies; otherwise the entry expires
            // absolutely at now plus the span, e.g. 90 seconds after this call.
            if (expires == null)
                response = appCache.GetOrAdd(cacheKey, () =>
                    logger != null ?
                    client.Execute<T>(request, logger) :
                RestClientSyncExtensions.Execute<T>(client, request)
                );
            else
                response = appCache.GetOrAdd(cacheKey, () =>
                    logger != null ?
                    client.Execute<T>(request, logger) :
                RestClientSyncExtensions.Execute<T>(client, request), DateTimeOffset.Now.AddSeconds(expires.Value.TotalSeconds));

            if (response.IsSuccessful == false)
                appCache.Remove(cacheKey);

            return response;
        }
    }
}
