/*
 * Signs the user in through an OpenID Connect browser login, keeps the resulting account in secure
 * storage under the configured ServiceId, and answers sign-out and current-account requests from
 * that same storage. All three handlers read ServiceId the same way, so they share one stored
 * account slot. The sign-in handler reads the stored account before it saves the new one. That
 * earlier account decides whether AccountChangedEvent is raised ahead of SignInEvent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common.Commands;
using Common.Configuration;
using Common.Contracts.Accounts;
using Common.Contracts.Models;
using Common.Events;
using Common.Queries;
using Common.Xamarin.Forms.Authentication.Contracts.Commands;
using Common.Xamarin.Forms.Authentication.Contracts.Events;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Xamarin.Auth;

namespace Common.Xamarin.Forms.Authentication.Handlers.Commands
{
    /// <summary>
    /// Signs in through the OpenID Connect server in the browser, stores the account under the
    /// app's ServiceId and raises SignInEvent, after AccountChangedEvent when another user signed
    /// in than the one stored.
    /// </summary>
    public class OidcSignInCommandHandler : ICommandHandlerAsync<SignInCommand>
    {
        private readonly OidcClientOptions _options;
        private readonly IdentityServerConfiguration _identityServer;
        private readonly IBrowser _browser;
        private readonly IConfiguration _configuration;
        private readonly IEventDispatcher _eventDispatcher;

        public OidcSignInCommandHandler(OidcClientOptions options, IdentityServerConfiguration identityServer, IBrowser browser, IConfiguration configuration, IEventDispatcher eventDispatcher)
        {
            _options = options;
            _identityServer = identityServer;
            _browser = browser;
            _configuration = configuration;
            _eventDispatcher = eventDispatcher;
        }

        /// <summary>
        /// The options object is injected and shared, and every call overwrites its fields from the
        /// identity server configuration. A change to that configuration therefore applies from the
        /// next sign-in.
        /// </summary>
        public async Task ExecuteAsync(SignInCommand command)
        {
            _options.Authority = _identityServer.Authority;
            _options.ClientId = _identityServer.ClientId;
            _options.ClientSecret = _identityServer.ClientSecret;
            _options.Scope = _identityServer.Scope;
            _options.RedirectUri = _identityServer.RedirectUri;
            _options.PostLogoutRedirectUri = _identityServer.PostLogoutRedirectUri;
            _options.Browser = _browser;

            // LoginAsync drives the whole flow through the given browser. A cancelled or failed
            // login returns IsError, which becomes the exception below, so no account is saved and
            // no event is raised.
            var result = await new OidcClient(_options).LoginAsync(new LoginRequest());
            if (result.IsError)
            {
                throw new System.InvalidOperationException($"Sign-in failed: {result.Error}");
            }

            // Gives null for a claim the user lacks. A missing "name" claim is therefore stored as
            // a null full_name rather than failing.
            string Claim(string type) => result.User.FindFirst(type)?.Value;
            // The account name and "username" fall back to "sub" when there is no
            // preferred_username. For example, sub "42" with no preferred_username gives an
            // account named "42".
            var account = new Account(Claim("preferred_username") ?? Claim("sub"), new Dictionary<string, string>
            {
                ["id"] = Claim("sub"),
                ["username"] = Claim("preferred_username") ?? Claim("sub"),
                ["full_name"] = Claim("name"),
                ["access_token"] = result.AccessToken,
                ["expiry"] = result.AccessTokenExpiration.ToUniversalTime().ToString("s")
            });

            // Falls back to an empty ServiceId when the setting is absent. Sign-out and the
            // current-account query use the same fallback, so all three still meet in one slot.
            var serviceId = _configuration.GetValueOrDefault("ServiceId", string.Empty);
            // Read before Save, so that it still holds the account from before this sign-in.
            var previous = SecureStorageAccountStore.FindAccountsForService(serviceId).FirstOrDefault();
            SecureStorageAccountStore.Save(account, serviceId);

            // On a first sign-in (previous is null), or when the same "id" signs in again, only
            // SignInEvent is raised. When the ids differ, AccountChangedEvent is raised first.
            if (previous != null && previous.Properties["id"] != account.Properties["id"])
            {
                await _eventDispatcher.RaiseEventAsync(new AccountChangedEvent { Account = account });
            }

            await _eventDispatcher.RaiseEventAsync(new SignInEvent { Account = account });
        }
    }

    /// <summary>
    /// Removes the stored account and raises SignOutEvent.
    /// </summary>
    public class SignOutCommandHandler : ICommandHandlerAsync<SignOutCommand>
    {
        private readonly IConfiguration _configuration;
        private readonly IEventDispatcher _eventDispatcher;

        public SignOutCommandHandler(IConfiguration configuration, IEventDispatcher eventDispatcher)
        {
            _configuration = configuration;
            _eventDispatcher = eventDispatcher;
        }

        public Task ExecuteAsync(SignOutCommand command)
        {
            // The stored account is deleted before SignOutEvent goes out. Handlers of the event
            // that run the current-account query then get null.
            SecureStorageAccountStore.Delete(_configuration.GetValueOrDefault("ServiceId", string.Empty));
            return _eventDispatcher.RaiseEventAsync(new SignOutEvent());
        }
    }

    /// <summary>
    /// The stored account, or null when nobody is signed in.
    /// </summary>
    public class CurrentAccountQueryHandler : IQueryHandlerAsync<CurrentAccountQuery, Account>
    {
        private readonly IConfiguration _configuration;

        public CurrentAccountQueryHandler(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public Task<Account> HandleAsync(CurrentAccountQuery query)
        {
            // FirstOrDefault gives null when nothing is stored under the ServiceId. That null is
            // the "signed out" answer.
            return Task.FromResult(SecureStorageAccountStore.FindAccountsForService(_configuration.GetValueOrDefault("ServiceId", string.Empty)).FirstOrDefault());
        }
    }
}
