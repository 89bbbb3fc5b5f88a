// Stand-in for Xamarin.Essentials 1.8.1 WebAuthenticator: plays the browser with HttpClient, following redirects to the callback.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Opens the sign-in address and waits for the redirect to the app's callback address.
    /// </summary>
    public static class WebAuthenticator
    {
        /// <summary>
        /// Requests the start address and follows its redirects until one points at the callback
        /// address (same scheme, host and path); that redirect's query and fragment parameters are the result.
        /// A page that answers without redirecting counts as the user closing the browser.
        /// </summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            var callback = callbackUrl.GetLeftPart(UriPartial.Path);
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var current = url;
                while (true)
                {
                    using (var response = await client.GetAsync(current).ConfigureAwait(false))
                    {
                        var location = response.Headers.Location;
                        if ((int)response.StatusCode / 100 != 3 || location == null)
                        {
                            throw new TaskCanceledException($"{current} answered {(int)response.StatusCode} without redirecting to {callbackUrl}.");
                        }
                        current = location.IsAbsoluteUri ? location : new Uri(current, location);
                        if (current.AbsoluteUri.StartsWith(callbackUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase)
                            || string.Equals(current.GetLeftPart(UriPartial.Path), callback, StringComparison.OrdinalIgnoreCase))
                        {
                            return new WebAuthenticatorResult(Parameters(current));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The url-decoded query parameters, then the fragment's (a fragment value wins).
        /// </summary>
        private static Dictionary<string, string> Parameters(Uri uri)
        {
            var parameters = new Dictionary<string, string>();
            foreach (var part in (uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#')).Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                var equals = part.IndexOf('=');
                var key = WebUtility.UrlDecode(equals < 0 ? part : part.Substring(0, equals));
                parameters[key] = equals < 0 ? string.Empty : WebUtility.UrlDecode(part.Substring(equals + 1));
            }
            return parameters;
        }
    }

    /// <summary>
    /// The parameters the callback address was given.
    /// </summary>
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; }
    }
}
