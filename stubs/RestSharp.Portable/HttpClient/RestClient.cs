// Stand-in for RestSharp.Portable 3.x (RestSharp.Portable.HttpClient): RestClient, which sends an IRestRequest over System.Net.Http.HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using RestSharp.Portable.Deserializers;
using RestSharp.Portable.HttpClient.Impl;

namespace RestSharp.Portable.HttpClient
{
    /// <summary>
    /// Sends requests to BaseUrl and reads each reply through the deserializer registered for its
    /// content type. JSON types start with a JsonDeserializer.
    /// </summary>
    public class RestClient : IRestClient, IDisposable
    {
        private readonly Dictionary<string, IDeserializer> _handlers = new Dictionary<string, IDeserializer>(StringComparer.OrdinalIgnoreCase);

        public RestClient(Uri baseUrl)
        {
            BaseUrl = baseUrl;

            var json = new JsonDeserializer();
            foreach (var contentType in new[] { "application/json", "text/json", "text/x-json", "text/javascript" })
            {
                _handlers[contentType] = json;
            }
        }

        public Uri BaseUrl { get; }

        public IAuthenticator Authenticator { get; set; }

        /// <summary>
        /// Builds the message handler of the HttpClient made for each request.
        /// </summary>
        public DefaultHttpClientFactory HttpClientFactory { get; set; } = new DefaultHttpClientFactory();

        /// <summary>
        /// When false, a reply outside 2xx throws HttpRequestException; when true it is returned.
        /// </summary>
        public bool IgnoreResponseStatusCode { get; set; }

        /// <summary>
        /// Null keeps the HttpClient default of 100 seconds.
        /// </summary>
        public TimeSpan? Timeout { get; set; }

        public void AddHandler(string contentType, IDeserializer deserializer)
        {
            _handlers[contentType] = deserializer;
        }

        public IDeserializer GetHandler(string contentType)
        {
            return contentType != null && _handlers.TryGetValue(contentType, out var deserializer) ? deserializer : null;
        }

        /// <summary>
        /// Every content type handled by an instance of oldType gets the new deserializer.
        /// </summary>
        public void ReplaceHandler(Type oldType, IDeserializer deserializer)
        {
            foreach (var contentType in _handlers.Where(x => x.Value.GetType() == oldType).Select(x => x.Key).ToList())
            {
                _handlers[contentType] = deserializer;
            }
        }

        /// <summary>
        /// Pre-authenticates, sends, and when the authenticator takes up a challenge in the reply,
        /// sends once more after it is handled. Data is read only from a 2xx reply.
        /// </summary>
        public async Task<IRestResponse<T>> Execute<T>(IRestRequest request)
        {
            if (Authenticator != null && Authenticator.CanPreAuthenticate(this, request, null))
            {
                await Authenticator.PreAuthenticate(this, request, null);
            }

            using (var client = new HttpClientWrapper(HttpClientFactory.CreateHttpClient(this, request)))
            {
                if (Timeout.HasValue)
                {
                    client.Client.Timeout = Timeout.Value;
                }

                var message = await SendAsync(client, request);

                if (Authenticator != null && Authenticator.CanHandleChallenge(client, message.Request, null, message))
                {
                    await Authenticator.HandleChallenge(client, message.Request, null, message);
                    message.Message.Dispose();
                    message = await SendAsync(client, request);
                }

                using (var reply = message.Message)
                {
                    if (!IgnoreResponseStatusCode)
                    {
                        reply.EnsureSuccessStatusCode();
                    }

                    var bytes = reply.Content == null ? new byte[0] : await reply.Content.ReadAsByteArrayAsync();
                    var response = new RestResponse<T>
                    {
                        StatusCode = reply.StatusCode,
                        StatusDescription = reply.ReasonPhrase,
                        IsSuccess = reply.IsSuccessStatusCode,
                        ContentType = reply.Content?.Headers.ContentType?.MediaType ?? string.Empty,
                        RawBytes = bytes,
                        Content = Encoding.UTF8.GetString(bytes),
                        Headers = new HttpHeadersWrapper(reply.Headers, reply.Content?.Headers)
                    };

                    var handler = GetHandler(response.ContentType);
                    if (response.IsSuccess && handler != null)
                    {
                        response.Data = handler.Deserialize<T>(response);
                    }

                    return response;
                }
            }
        }

        private async Task<HttpResponseMessageWrapper> SendAsync(HttpClientWrapper client, IRestRequest request)
        {
            var message = new HttpRequestMessageWrapper(new HttpRequestMessage(new HttpMethod(request.Method.ToString()), BuildUri(request)));

            foreach (var header in request.Headers)
            {
                message.Headers.Add(header.Key, header.Value);
            }

            if (request.Body != null)
            {
                message.Message.Content = new ByteArrayContent(request.Serializer.Serialize(request.Body));
                message.Message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(request.Serializer.ContentType);
            }

            if (Authenticator != null && Authenticator.CanPreAuthenticate(client, message, null))
            {
                await Authenticator.PreAuthenticate(client, message, null);
            }

            return new HttpResponseMessageWrapper(message, await client.Client.SendAsync(message.Message));
        }

        /// <summary>
        /// Resource is resolved against BaseUrl by the Uri rules; query parameters are appended
        /// URL-encoded, e.g. "a b" as "a%20b".
        /// </summary>
        private Uri BuildUri(IRestRequest request)
        {
            var uri = string.IsNullOrEmpty(request.Resource) ? BaseUrl : new Uri(BaseUrl, request.Resource);

            if (request.QueryParameters.Count == 0)
            {
                return uri;
            }

            var query = string.Join("&", request.QueryParameters.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value ?? string.Empty)));
            return new UriBuilder(uri) { Query = uri.Query.Length > 1 ? uri.Query.Substring(1) + "&" + query : query }.Uri;
        }

        /// <summary>
        /// Each request's HttpClient is disposed when that request ends, so nothing is held here.
        /// </summary>
        public void Dispose()
        {
        }

        private class RestResponse<TData> : IRestResponse<TData>
        {
            public HttpStatusCode StatusCode { get; set; }

            public string StatusDescription { get; set; }

            public bool IsSuccess { get; set; }

            public string ContentType { get; set; }

            public byte[] RawBytes { get; set; }

            public string Content { get; set; }

            public IHttpHeaders Headers { get; set; }

            public TData Data { get; set; }
        }
    }
}
