/*
 * Supplies bearer tokens for REST and HTTP requests from the first account stored in secure
 * storage under the configured "ServiceId", and decides when an expiring or rejected session
 * should start an interactive sign-in. CanPreAuthenticate loads that account into _account and
 * must run before PreAuthenticate, which reads its "access_token". The challenge methods share
 * static state across all instances: a flag that blocks overlapping challenges and a count of
 * consecutive 401/403 responses. On application open, a challenge flag that is still set is
 * cleared after a delay.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common.Commands;
using Common.Configuration;
using Common.Contracts.UI.Events;
using Common.Events;
using Common.Xamarin.Forms.Authentication;
using Common.Xamarin.Forms.Authentication.Contracts.Commands;
using RestSharp.Portable;
using Xamarin.Auth;

namespace Mobile.Services
{
    public class AlbeRaAuthenticator : IAuthenticator, IEventHandlerAsync<ApplicationOpenedEvent>
    {
        private readonly IConfiguration       _configuration;
        private readonly ICommandDispatcher   _commandDispatcher;

        private Account _account;

        /// <summary>
        /// Static, so every instance sees the same challenge in progress; it is cleared when the
        /// sign-in finishes, when dispatch throws, or two seconds after the app is opened.
        /// </summary>
        private static volatile bool _challenging;
        private static volatile int _consecutiveUnauthorizedResponses;
        private static volatile TaskCompletionSource<ICommandResponse> _challengeTask;

        public AlbeRaAuthenticator(IConfiguration configuration, ICommandDispatcher commandDispatcher)
        {
            _configuration = configuration;
            _commandDispatcher = commandDispatcher;
        }

        /// <summary>
        /// Returns true only when a stored account exists and is more than ten minutes from expiry,
        /// because a null account counts as expired; the loaded account is kept for the
        /// PreAuthenticate call that follows.
        /// </summary>
        public bool CanPreAuthenticate(IRestClient client, IRestRequest request, ICredentials credentials)
        {
            _account = SecureStorageAccountStore.FindAccountsForService(_configuration.GetValueOrDefault("ServiceId", String.Empty)).FirstOrDefault();

            if (IsAccountExpired(_account))
            {
                return false;
            }

            return _account != null;
        }

        public bool CanPreAuthenticate(IHttpClient client, IHttpRequestMessage request, ICredentials credentials)
        {
            _account = SecureStorageAccountStore.FindAccountsForService(_configuration.GetValueOrDefault("ServiceId", String.Empty)).FirstOrDefault();

            if (IsAccountExpired(_account))
            {
                return false;
            }

            return _account != null;
        }

        /// <summary>
        /// Returns false while a sign-in is running, and true at once when the account is missing
        /// or near expiry. Otherwise it returns true only on the third 401 or 403 in a row and
        /// resets the count: 401, 403, 401 counts 1, 2, 3 and challenges, while 401, 200, 401
        /// counts 1, 0, 1 and does not.
        /// </summary>
        public bool CanHandleChallenge(IHttpClient client, IHttpRequestMessage request, ICredentials credentials, IHttpResponseMessage response)
        {
            if (_challenging)
            {
                return false;
            }

            if (IsAccountExpired(_account))
            {
                return true;
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                _consecutiveUnauthorizedResponses++;
            }
            else
            {
                _consecutiveUnauthorizedResponses = 0;
            }

            if (_consecutiveUnauthorizedResponses >= 3)
            {
                _consecutiveUnauthorizedResponses = 0;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the account that CanPreAuthenticate loaded into _account.
        /// </summary>
        public Task PreAuthenticate(IRestClient client, IRestRequest request, ICredentials credentials)
        {
            request.AddHeader("Authorization", $"Bearer {_account.Properties["access_token"]}");

            return Task.CompletedTask;
        }

        public Task PreAuthenticate(IHttpClient client, IHttpRequestMessage request, ICredentials credentials)
        {
            request.SetAuthorizationHeader(AuthHeader.Www, $"Bearer {_account.Properties["access_token"]}");

            return Task.CompletedTask;
        }

        /// <summary>
        /// The returned task completes only when the dispatched SignInCommand does, carrying its
        /// result, fault or cancellation through _challengeTask.
        /// </summary>
        public Task HandleChallenge(IHttpClient client, IHttpRequestMessage request, ICredentials credentials, IHttpResponseMessage response)
        {
            _challenging = true;

            try
            {

                _challengeTask = new TaskCompletionSource<ICommandResponse>();

                _commandDispatcher.DispatchAsync(new SignInCommand()).ContinueWith(x =>
                {
                    // Completes the challenge task with the sign-in result, fault or
                    // cancellation, then clears the flag so that later challenges can be handled
                    // again.
                    if (x.IsFaulted)
                        _challengeTask.SetException(x.Exception.InnerExceptions);
                    else if (x.IsCanceled)
                        _challengeTask.SetCanceled();
                    else
                        _challengeTask.SetResult(x.Result);

                    _challenging = false;
                });

                return _challengeTask.Task;
            }
            catch
            {
                // Covers dispatch throwing before the continuation is attached, so the flag does
                // not stay set.
                _challenging = false;
                throw;
            }
        }

        /// <summary>
        /// Treats the account as expired ten minutes early: with expiry 12:00 and now 11:55, 11:55
        /// plus ten minutes is 12:05, later than 12:00, so the result is true.
        /// </summary>
        private static bool IsAccountExpired(Account account)
        {
            if (account == null)
            {
                return true;
            }

            var expiry = DateTime.Parse(account.Properties["expiry"]);
            return DateTime.UtcNow.AddMinutes(10) > expiry;
        }

        /// <summary>
        /// Returns at once; a background task clears a still-set challenge flag two seconds later,
        /// letting CanHandleChallenge start a new sign-in.
        /// </summary>
        public Task HandleAsync(ApplicationOpenedEvent raisedEvent)
        {
            if (_challenging)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(2000);

                    _challenging = false;
                });
            }

            return Task.CompletedTask;
        }
    }
}
