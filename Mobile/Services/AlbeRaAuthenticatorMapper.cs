/*
 * Gives the REST layer an authenticator per request object. It returns the configuration's
 * Authenticator when AlbeRaRestApi reports it can handle the object, and null otherwise.
 */
using Common.Services;
using RestSharp.Portable;
using System;
using System.Threading.Tasks;
using Common;
using Common.Contracts.Connectivity;

namespace Mobile.Services
{
    public class AlbeRaAuthenticatorMapper : IRestAuthenticatorMapper
    {
        private AlbeRaRestApiConfiguration _configuration;
        private readonly AlbeRaRestApi _api;

        public AlbeRaAuthenticatorMapper(AlbeRaRestApiConfiguration configuration, AlbeRaRestApi api)
        {
            _configuration = configuration;
            _api = api;
        }

        public async Task<IAuthenticator> GetAuthenticatorAsync(object obj)
        {
            return await _api.CanHandleAsync(obj) ? _configuration.Authenticator : null;
        }
    }
}
