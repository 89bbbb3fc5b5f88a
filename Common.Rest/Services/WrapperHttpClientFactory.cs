/*
 * A RestSharp.Portable HTTP client factory that passes each base message handler through the
 * configured wrappers in array order, so the last wrapper becomes the outermost handler. When
 * AnyAndNotNull is false for the wrapper array, the base handler is returned unchanged.
 */
namespace Common.Services
{
    using Collections;
    using RestSharp.Portable;
    using RestSharp.Portable.HttpClient.Impl;
    using System.Net.Http;

    public class WrapperHttpClientFactory : DefaultHttpClientFactory
    {
        private IHttpMessageHandlerWrapper[] _wrappers;

        public WrapperHttpClientFactory(IHttpMessageHandlerWrapper[] wrappers)
        {
            _wrappers = wrappers;
        }

        protected override HttpMessageHandler CreateMessageHandler(IRestClient client, IRestRequest request)
        {
            var handler = base.CreateMessageHandler(client, request);

            if(_wrappers.AnyAndNotNull())
            {
                foreach(var wrapper in _wrappers)
                    handler = wrapper.WrapHttpMessageHandler(handler);
            }

            return handler;
        }
    }
}
