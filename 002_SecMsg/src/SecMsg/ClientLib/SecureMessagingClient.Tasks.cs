/*
 * Sends a typed request to the messaging service and wraps the answer in a
 * SecureMessagingClientResult, with a cache, event handlers and at most one retry around it.
 * RunTask lets identical callers share a PreCreateMessage that is already running; RunTaskCore
 * does the work. It raises BeforeExecute, then loops: it builds, sends and logs the request, falls
 * back to the cache on a transport failure, lets ExecuteError and ExecuteErrorStatic ask for a
 * retry or a cached answer, and checks the answer with HandleResponse. Afterwards it may cache the
 * answer, throw a cacheable error, and pass the data to onData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using SecMsg.ClientLib.Extensions;
using SecMsg.ClientLib.Models;
using SecMsg.ClientLib.Utilities;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using ServiceStack;

namespace SecMsg.ClientLib
{
    public partial class SecureMessagingClient
    {
        /// <summary>
        /// The call shape with named options. A null httpMethod takes the verb of the DTO's Route.
        /// </summary>
        public Task<SecureMessagingClientResult<T>> ExecuteTaskAsync<T>(
            IReturn<T> requestDto,
            Method? httpMethod = null,
            bool bypassCache = false,
            bool tryRefreshInvalidToken = true,
            CancellationToken cancellationToken = default,
            IEnumerable<Tuple<string, string>> headers = null)
            where T : class, new()
        {
            return ExecuteTaskAsync(requestDto, httpMethod ?? GetMethod(requestDto), cancellationToken, bypassCache, headers);
        }

        public Task<byte[]> ExecuteTaskAsyncRaw<T>(IReturn<T> requestDto, CancellationToken token = default)
        {
            return ExecuteTaskAsyncRaw(requestDto, GetMethod(requestDto), token);
        }

        /// <summary>
        /// Sends the request at most twice: the second pass runs only when the first answer asked
        /// for it (expired session renewed, a handler asking for an immediate retry, a connection
        /// timeout whose handler asks to retry). The request is built anew on each pass, so a
        /// renewed session token goes out with the retry.
        /// </summary>
        async Task<SecureMessagingClientResult<T>> RunTask<T>(IReturn<T> requestDto, Method method, CancellationToken token,
            IEnumerable<Tuple<string, string>> headers, bool cacheResult, bool returnCachedOnFail, bool ignoreApiErrors,
            bool throwAllErrors, bool skipBeforeAndErrorHandlers, Func<T, Task> onData)
            where T : class, new()
        {
            // A PreCreate of the same draft that is already running is shared, not sent twice.
            if (requestDto is PreCreateMessage)
            {
                // Key of the shared task: identical drafts serialize to the same JSON and so give
                // the same hash.
                var hash = JsonConvert.SerializeObject(requestDto).HashString();
                preCreateMessageHash = hash;
                // The continuation boxes the result to object, so tasks of any T fit one table.
                // Reading t.Result on a faulted task throws AggregateException, which the catch
                // below unwraps.
                var shared = activeTasks.GetOrAdd(hash, _ => RunTaskCore(requestDto, method, token, headers, cacheResult, returnCachedOnFail,
                    ignoreApiErrors, throwAllErrors, skipBeforeAndErrorHandlers, onData).ContinueWith(t => (object)t.Result, TaskContinuationOptions.ExecuteSynchronously));
                try
                {
                    return (SecureMessagingClientResult<T>)await shared;
                }
                catch (AggregateException e) when (e.InnerExceptions.Count == 1)
                {
                    throw e.InnerException;
                }
                finally
                {
                    // Every waiting caller removes the entry when it is done, so an identical
                    // PreCreate that starts after the first has finished is sent again, not
                    // joined.
                    activeTasks.TryRemove(hash, out _);
                }
            }

            return await RunTaskCore(requestDto, method, token, headers, cacheResult, returnCachedOnFail, ignoreApiErrors, throwAllErrors, skipBeforeAndErrorHandlers, onData);
        }

        async Task<SecureMessagingClientResult<T>> RunTaskCore<T>(IReturn<T> requestDto, Method method, CancellationToken token,
            IEnumerable<Tuple<string, string>> headers, bool cacheResult, bool returnCachedOnFail, bool ignoreApiErrors,
            bool throwAllErrors, bool skipBeforeAndErrorHandlers, Func<T, Task> onData)
            where T : class, new()
        {
            // Runs once per call, before the loop, not once per pass.
            if (!skipBeforeAndErrorHandlers && BeforeExecute != null)
                await BeforeExecute(this, new SecureMessagingClientBeforeExecuteEventArgs());

            IRestResponse resp = null;
            ServiceStack.ResponseStatus respStatus = null;
            T data = null;
            var errorCachedOut = false;

            // retries is 2 on the first pass and 1 on the second, so each "retries > 1" test below
            // means a retry is still allowed.
            for (int retries = 2; retries > 0; retries--)
            {
                var req = ToRequest(requestDto, method);
                foreach (var header in headers ?? Enumerable.Empty<Tuple<string, string>>())
                    req.AddHeader(header.Item1, header.Item2);

                logger.Info("Calling {0}{1}  [{2}]", BaseUrl, req.Resource, requestDto.GetType().Name);

                var performance = new PerformanceLogging();
                resp = await ExecuteTaskAsync(req, token).ConfigureAwait(false);
                performance.WriteLog(new BackendEndpointsPerformanceLogModel
                {
                    BaseUrl = BaseUrl,
                    ResourceName = req.Resource,
                    HttpStatusCodeReturned = resp.StatusCode,
                    NetworkData = new NetworkDataModel { RequestData = req, ResponseData = resp }
                });

                // Checked only after the timing is logged, so a cancelled call still leaves its
                // log line.
                token.ThrowIfCancellationRequested();

                if (resp.ResponseStatus != RestSharp.ResponseStatus.Completed)
                {
                    // On a transport failure a cached answer may stand in. When ThrowIfErrors
                    // raises a SecureMessagingServicesException for it, a code in CacheableErrors
                    // is rethrown as the result; any other cached error is dropped and the failure
                    // is handled below.
                    if (returnCachedOnFail && cache != null && cache.TryGet(requestDto, out T cached))
                    {
                        try
                        {
                            SecureMessagingRestClient.ThrowIfErrors(cached.GetResponseStatus(), cached, null);
                            return new SecureMessagingClientResult<T>(cached, true, null);
                        }
                        catch (SecureMessagingServicesException e)
                        {
                            if (CacheableErrors.Contains(e.Response?.ErrorCode))
                                throw;
                        }
                    }

                    // Only a timeout on the first pass can be retried, and only when a
                    // ConnectionTimeout handler sets Retry.
                    if (resp.ResponseStatus == RestSharp.ResponseStatus.TimedOut && retries > 1)
                    {
                        var timeout = new TimeoutEventArgs();
                        ConnectionTimeout?.Invoke(this, timeout);
                        if (timeout.Retry)
                            continue;
                    }

                    throw new SecureMessagingClientException(resp.ResponseStatus, resp.StatusCode, this, resp.ErrorMessage);
                }

                // The error handlers see every API error first: they may renew the session or the
                // address and ask for an immediate retry, or ask for the cached answer.
                var error = CheckForErrors<T>(resp, GetSessionTokenFromRequest(req), req.Resource);
                if (error != null && !skipBeforeAndErrorHandlers)
                {
                    if (ExecuteError != null)
                    {
                        await ExecuteError(this, error);
                        // UseCacheOnly answers from the cache only when an entry exists; otherwise
                        // the error goes on to the static handler and HandleResponse.
                        if (error.UseCacheOnly && cache != null && cache.TryGet(requestDto, out T cachedOnly))
                            return new SecureMessagingClientResult<T>(cachedOnly, true, null);
                    }

                    var staticError = new StaticSecureMessagingClientErrorEventArgs { ErrorCode = error.ErrorCode, StatusCode = resp.StatusCode };
                    ExecuteErrorStatic?.Invoke(this, staticError);

                    // Either handler can ask for a retry. VerifyBaseUrl runs first, and the next
                    // pass rebuilds the request from scratch, so it can reach a changed address.
                    // Example: a session renewed by ExecuteError on pass one is sent on pass two;
                    // an error on that pass falls through to HandleResponse.
                    if ((error.RetryImmediately || staticError.RetryImmediately) && retries > 1)
                    {
                        VerifyBaseUrl();
                        continue;
                    }
                }

                data = resp.GetData<T>();
                // When HandleResponse reports failure, a cacheable error code ends the loop so the
                // answer is cached and then thrown. Any other failure loops again, which on the
                // second pass simply ends the loop with the data as read.
                if (!await HandleResponse<T>(resp, retries > 1, token, ignoreApiErrors, throwAllErrors))
                {
                    respStatus = data?.GetResponseStatus();
                    if (respStatus != null && CacheableErrors.Contains(respStatus.ErrorCode))
                    {
                        errorCachedOut = true;
                        break;
                    }
                    continue;
                }

                respStatus = data?.GetResponseStatus();
                break;
            }

            // Successful answers and cacheable error answers are stored, so a later cached read
            // reproduces the same error.
            if (data != null && cacheResult && cache != null)
                if (errorCachedOut || String.IsNullOrEmpty(respStatus?.ErrorCode))
                    cache.Insert(requestDto, data);

            // The cacheable error is thrown only after it has been stored; onData and the returned
            // result are then skipped.
            if (errorCachedOut)
                SecureMessagingRestClient.ThrowIfErrors(respStatus, data, resp);

            if (onData != null && data != null)
                await onData(data);

            // false marks a live answer rather than a cached one.
            return new SecureMessagingClientResult<T>(data, false, resp?.Headers);
        }
    }
}
