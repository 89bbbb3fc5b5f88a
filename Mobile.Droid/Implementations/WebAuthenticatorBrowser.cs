/*
 * Connects the platform web authenticator to the OIDC client's browser interface. It opens the
 * start URL and waits for the redirect to the end URL. It then rebuilds a response URL whose
 * fragment carries the returned code, id token, scope, state and session state, and hands it back
 * for the OIDC client to read.
 */
using IdentityModel.OidcClient.Browser;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Mobile.Droid.Implementations
{
    internal class WebAuthenticatorBrowser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken)
        {
            var authResult = await WebAuthenticator.AuthenticateAsync(new System.Uri(options.StartUrl), new System.Uri(options.EndUrl));

            return new BrowserResult
            {
                Response = ParseAuthenticatorResult(options.EndUrl, authResult)
            };
        }

        private string ParseAuthenticatorResult(string endUrl, WebAuthenticatorResult result)
        {
            // A null result makes every value null, which interpolates as empty text. A missing
            // key yields an empty string, giving for example "code=&".
            var authCode = result?.Properties.GetValueOrDefault("code", string.Empty);
            var scope = result?.Properties.GetValueOrDefault("scope", string.Empty);
            var state = result?.Properties.GetValueOrDefault("state", string.Empty);
            var sessionState = result?.Properties.GetValueOrDefault("session_state", string.Empty);
            var idToken = result?.Properties.GetValueOrDefault("id_token", string.Empty);

            // Values go after '#' as received, for example endUrl#code=abc&id_token=&scope=openid.
            return $"{endUrl}#code={authCode}&id_token={idToken}&scope={scope}&state={state}&session_state={sessionState}";
        }
    }
}
