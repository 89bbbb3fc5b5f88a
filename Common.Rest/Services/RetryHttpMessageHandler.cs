/*
 * A delegating HTTP handler that resends a request while the server answers 503 or 429 and retries
 * network failures a limited number of times. WrapHttpMessageHandler installs the given handler as
 * its inner handler and returns itself, so handlers can be chained. Each retry waits RetryWait.
 * Busy replies are retried without limit, while a socket error found anywhere in the
 * inner-exception chain is retried until RetryAttempts sends have been made and is then thrown.
 */
namespace Common.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    public class RetryHttpMessageHandler : DelegatingHandler, IHttpMessageHandlerWrapper
    {
        /// <summary>
        /// The InnerException chain is walked recursively, so a SocketException wrapped inside an
        /// HttpRequestException still counts as a network error.
        /// </summary>
        private static bool IsNetworkError(Exception ex)
        {
            if (ex is SocketException)
                return true;

            if (ex.InnerException != null)
                return IsNetworkError(ex.InnerException);

            return false;
        }

        public TimeSpan RetryWait { get; set; } = TimeSpan.FromSeconds(5);

        public int RetryAttempts { get; set; } = 3;

        public HttpMessageHandler WrapHttpMessageHandler(HttpMessageHandler handler)
        {
            InnerHandler = handler;
            return this;
        }

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            int attempts = 0;
            HttpResponseMessage response = null;
            var toleratedExceptions = new List<Exception>();

            while(response == null)
            {
                try
                {
                    attempts++;
                    // The same request message is sent again on every retry.
                    response = await base.SendAsync(request, cancellationToken);

                    // Retry while the service is unavailable
                    if(response.StatusCode == HttpStatusCode.ServiceUnavailable)
                    {
                        // The busy response is disposed before it is discarded, and setting it to
                        // null keeps the loop running.
                        response.Dispose();
                        response = null;
                    }

                    // Retry while the response is too busy
                    if (response != null && response.StatusCode == (HttpStatusCode)429)
                    {
                        response.Dispose();
                        response = null;
                    }

                    if(response != null)
                    {
                        attempts = 0;
                        toleratedExceptions.Clear();
                    }
                }
                catch (Exception ex)
                {
                    // Non-network errors, for example a TaskCanceledException with no socket error
                    // inside it, are rethrown at once without retry.
                    if(!IsNetworkError(ex))
                    {
                        attempts = 0;
                        toleratedExceptions.Clear();
                        throw;
                    }

                    // attempts counts every send, including those answered 503 or 429. With the
                    // default of 3, two busy replies followed by a socket error rethrow that error
                    // at once. Three socket errors in a row throw an AggregateException holding
                    // all three.
                    if(RetryAttempts <= attempts)
                    {

                        var exceptions = toleratedExceptions.ToList();
                        attempts = 0;
                        toleratedExceptions.Clear();

                        if(exceptions.Any())
                            exceptions.Add(ex);

                        if(exceptions.Any())
                            throw new AggregateException(exceptions);

                        throw;
                    }

                    toleratedExceptions.Add(ex);
                }

                // The delay follows both busy replies and tolerated network errors, and it is not
                // tied to the cancellation token.
                if(response == null)
                    await Task.Delay(RetryWait);
            }

            return response;
        }
    }
}
