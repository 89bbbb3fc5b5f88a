// Stand-in for RestSharp.Portable 3.x (RestSharp.Portable.HttpClient.Impl): the HttpClient factory whose message handler can be overridden, and the wrappers handed to authenticators.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace RestSharp.Portable.HttpClient.Impl
{
    /// <summary>
    /// Makes the HttpClient for one request on the handler from CreateMessageHandler.
    /// </summary>
    public class DefaultHttpClientFactory
    {
        internal System.Net.Http.HttpClient CreateHttpClient(IRestClient client, IRestRequest request)
        {
            return new System.Net.Http.HttpClient(CreateMessageHandler(client, request), true);
        }

        protected virtual HttpMessageHandler CreateMessageHandler(IRestClient client, IRestRequest request)
        {
            return new HttpClientHandler();
        }
    }

    internal class HttpClientWrapper : IHttpClient, System.IDisposable
    {
        public HttpClientWrapper(System.Net.Http.HttpClient client)
        {
            Client = client;
        }

        public System.Net.Http.HttpClient Client { get; }

        public void Dispose()
        {
            Client.Dispose();
        }
    }

    internal class HttpRequestMessageWrapper : IHttpRequestMessage
    {
        public HttpRequestMessageWrapper(HttpRequestMessage message)
        {
            Message = message;
            Headers = new HttpHeadersWrapper(message.Headers);
        }

        public HttpRequestMessage Message { get; }

        public IHttpHeaders Headers { get; }
    }

    internal class HttpResponseMessageWrapper : IHttpResponseMessage
    {
        public HttpResponseMessageWrapper(HttpRequestMessageWrapper request, HttpResponseMessage message)
        {
            Request = request;
            Message = message;
        }

        public HttpRequestMessageWrapper Request { get; }

        public HttpResponseMessage Message { get; }

        public HttpStatusCode StatusCode => Message.StatusCode;
    }

    /// <summary>
    /// Reads across several header sets (e.g. message and content headers); writes go to the
    /// first.
    /// </summary>
    internal class HttpHeadersWrapper : IHttpHeaders
    {
        private readonly HttpHeaders[] _headers;

        public HttpHeadersWrapper(params HttpHeaders[] headers)
        {
            _headers = headers.Where(x => x != null).ToArray();
        }

        public bool Contains(string name) => _headers.Any(x => x.Contains(name));

        public void Add(string name, string value) => _headers[0].TryAddWithoutValidation(name, value);

        public bool Remove(string name) => _headers[0].Remove(name);

        public IEnumerator<KeyValuePair<string, IEnumerable<string>>> GetEnumerator() => _headers.SelectMany(x => x).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
