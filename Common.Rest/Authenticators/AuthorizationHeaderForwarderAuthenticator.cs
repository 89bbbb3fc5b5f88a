/*
 * Copies the Authorization header of the incoming ASP.NET Core request onto outgoing
 * RestSharp.Portable requests. Both CanPreAuthenticate overloads report true only while an HTTP
 * context exists and its request carries that header. The PreAuthenticate overloads then read the
 * first value of that header. Challenges are declined: CanHandleChallenge only records the
 * response and returns false, and HandleChallenge does nothing.
 */
using Microsoft.AspNetCore.Http;
using RestSharp.Portable;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Common.Authenticators
{
    public class AuthorizationHeaderForwarderAuthenticator : IAuthenticator
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        /// <summary>
        /// Holds the response last passed to CanHandleChallenge. It is shared by every request that
        /// uses this instance and stays null until a challenge check happens.
        /// </summary>
        public IHttpResponseMessage Response;

        public AuthorizationHeaderForwarderAuthenticator(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        public bool CanPreAuthenticate(IRestClient client, IRestRequest request, System.Net.ICredentials credentials)
        {
            if (_httpContextAccessor.HttpContext == null)
            {
                return false;
            }
            else
            {
                return _httpContextAccessor.HttpContext.Request.Headers.ContainsKey("Authorization");
            }
        }

        public bool CanPreAuthenticate(IHttpClient client, IHttpRequestMessage request, System.Net.ICredentials credentials)
        {
            if (_httpContextAccessor.HttpContext == null)
            {
                return false;
            }
            else
            {
                return _httpContextAccessor.HttpContext.Request.Headers.ContainsKey("Authorization");
            }
        }

        public bool CanHandleChallenge(IHttpClient client, IHttpRequestMessage request, System.Net.ICredentials credentials, IHttpResponseMessage response)
        {
            // store response, challenges are not handled by this authenticator
            Response = response;

            return false;
        }

        public async Task PreAuthenticate(IRestClient client, IRestRequest request, System.Net.ICredentials credentials)
        {
            var authorization = _httpContextAccessor.HttpContext.Request.Headers["Authorization"].FirstOrDefault();
            // AddOrUpdateHeader replaces any Authorization header already on the request with the
            // forwarded value.
            request.AddOrUpdateHeader("Authorization", authorization);
        }

        public async Task PreAuthenticate(IHttpClient client, IHttpRequestMessage request, System.Net.ICredentials credentials)
        {
            var authorization = _httpContextAccessor.HttpContext.Request.Headers["Authorization"].FirstOrDefault();
            // Unlike the IRestRequest overload, this one keeps an Authorization header already set
            // on the outgoing message and does not overwrite it.
            if (!request.Headers.Contains("Authorization"))
            {
                request.Headers.Add("Authorization", authorization);
            }
        }

        public Task HandleChallenge(IHttpClient client, IHttpRequestMessage request, System.Net.ICredentials credentials, IHttpResponseMessage response)
        {
            return Task.CompletedTask;
        }
    }
}
