/*
 * Sends one HTTP request through a RestSharp.Portable client and returns the deserialized
 * response, letting pluggable mapper collections choose message-handler wrappers, deserializers,
 * an authenticator, a body serializer and a query-string serializer for each call. Every mapper is
 * asked with the same key: the request body when one is given, otherwise the Type object of the
 * expected response. Each mapper collection is optional; when it is null or empty, the JSON
 * defaults or no wrapper are used instead. Failed responses are logged and surface as
 * RestServiceException carrying the raw response data.
 */
using Common.Collections;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp.Portable;
using RestSharp.Portable.Deserializers;
using RestSharp.Portable.HttpClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// Mapper collections are held behind Lazy so the container's enumerables are only resolved
    /// when a request first reads Value.
    /// </summary>
    public class RestService : IRestService
    {
        private ILogger _logger;

        public Lazy<IEnumerable<IRestAuthenticatorMapper>> AuthenticatorMappers { get; set; }
        public Lazy<IEnumerable<IRestSerializerMapper>> RestSerializerMappers { get; set; }
        public Lazy<IEnumerable<IRestQueryStringSerializerMapper>> RestQueryStringSerializerMappers { get; set; }
        public Lazy<IEnumerable<IRestDeSerializerMapper>> RestDeSerializerMappers { get; set; }
        public Lazy<IEnumerable<IHttpMessageHandlerWrapperFactory>> HttpMessageHandlerWrapperFactories { get; set; }

        /// <summary>
        /// Returns an instance whose mapper properties are all null, so every request uses only the
        /// built-in JSON serializer, deserializer and query-string serializer, with no
        /// authenticator or handler wrappers.
        /// </summary>
        public static RestService Create()
        {
            return new RestService(null);
        }

        /// <summary>
        /// When no logger is passed and a resolver is registered, the logger is pulled from it;
        /// otherwise logging calls are skipped through the null-conditional operator.
        /// </summary>
        private RestService(ILogger<RestService> logger = null)
        {
            _logger = logger;

            if (_logger == null && DependencyResolver.Current != null)
            {
                _logger = DependencyResolver.GetService<ILogger<RestService>>();
            }
        }

        public RestService(Lazy<IEnumerable<IRestAuthenticatorMapper>> authenticatorMappers
            , Lazy<IEnumerable<IRestSerializerMapper>> restSerializerMappers
            , Lazy<IEnumerable<IRestDeSerializerMapper>> restDeSerializerMappers
            , Lazy<IEnumerable<IRestQueryStringSerializerMapper>> restQueryStringSerializerMappers
            , Lazy<IEnumerable<IHttpMessageHandlerWrapperFactory>> httpMessageHandlerWrapperFactories
            , ILogger<RestService> logger = null) : this(logger)
        {
            this.AuthenticatorMappers = authenticatorMappers;
            this.RestSerializerMappers = restSerializerMappers;
            this.RestDeSerializerMappers = restDeSerializerMappers;
            this.RestQueryStringSerializerMappers = restQueryStringSerializerMappers;
            this.HttpMessageHandlerWrapperFactories = httpMessageHandlerWrapperFactories;
        }

        /// <summary>
        /// Wraps already-built enumerables in Lazy instances so the request code can treat both
        /// constructor forms the same way.
        /// </summary>
        public RestService(IEnumerable<IRestAuthenticatorMapper> authenticatorMappers
            , IEnumerable<IRestSerializerMapper> restSerializerMappers
            , IEnumerable<IRestDeSerializerMapper> restDeSerializerMappers
            , IEnumerable<IRestQueryStringSerializerMapper> restQueryStringSerializerMappers
            , IEnumerable<IHttpMessageHandlerWrapperFactory> httpMessageHandlerWrapperFactories
            , ILogger<RestService> logger = null) : this(logger)
        {
            this.AuthenticatorMappers = new Lazy<IEnumerable<IRestAuthenticatorMapper>>(() => authenticatorMappers);
            this.RestSerializerMappers = new Lazy<IEnumerable<IRestSerializerMapper>>(() => restSerializerMappers);
            this.RestDeSerializerMappers = new Lazy<IEnumerable<IRestDeSerializerMapper>>(() => restDeSerializerMappers);
            this.RestQueryStringSerializerMappers = new Lazy<IEnumerable<IRestQueryStringSerializerMapper>>(() => restQueryStringSerializerMappers);
            this.HttpMessageHandlerWrapperFactories = new Lazy<IEnumerable<IHttpMessageHandlerWrapperFactory>>(() => httpMessageHandlerWrapperFactories);
        }

        public async Task<TResponse> RequestAsync<TResponse>(string method, Uri uri, object body = null) where TResponse : class, new()
        {
            // Mappers receive either the body instance or the Type object of TResponse, so a
            // mapper must handle both kinds of key.
            var mapperType = body != null ? body : typeof(TResponse);

            var client = new RestSharp.Portable.HttpClient.RestClient(uri);

            try
            {
                var wrappers = new List<IHttpMessageHandlerWrapper>();

                if (HttpMessageHandlerWrapperFactories != null)
                {
                    foreach (var wrapperMapper in HttpMessageHandlerWrapperFactories.Value.EmptyIfNull())
                    {
                        wrappers.AddRange(await wrapperMapper.GetWrappersAsync(mapperType));
                    }
                }

                // All wrappers from all factories are gathered, in factory order, into one
                // HttpClient factory for this client.
                client.HttpClientFactory = new WrapperHttpClientFactory(wrappers.ToArray());
                // The JSON handler is swapped for the default one first, so a mapper below that
                // registers a JSON content type replaces it in turn.
                client.ReplaceHandler(typeof(JsonDeserializer), new DefaultJsonDeserializer());

                if (RestDeSerializerMappers != null)
                {
                    foreach (var restDeSerializerMapper in RestDeSerializerMappers.Value.EmptyIfNull())
                    {
                        foreach (var restServiceDeserializer in await restDeSerializerMapper.GetDeSerializersAsync(mapperType))
                        {
                            foreach (var type in restServiceDeserializer.ContentTypes)
                            {
                                // For each content type a deserializer claims, an existing handler
                                // is replaced by its runtime type, otherwise the deserializer is
                                // added; a later mapper's claim on the same type wins.
                                var oldContentHandler = client.GetHandler(type);

                                if (oldContentHandler != null)
                                {
                                    client.ReplaceHandler(oldContentHandler.GetType(), restServiceDeserializer);
                                }
                                else
                                {
                                    client.AddHandler(type, restServiceDeserializer);
                                }
                            }
                        }
                    }
                }

                // Non-success statuses are not thrown by the client; they are checked through
                // IsSuccess after Execute.
                client.IgnoreResponseStatusCode = true;

                // Parsing ignores case, so "post" and "POST" both map to Method.POST; an unknown
                // name throws before any request is sent.
                var serviceMethod = (Method)Enum.Parse(typeof(Method), method, true);

                // The raw string is compared exactly, so only "HEAD" in upper case gets the short
                // timeout.
                client.Timeout = method == "HEAD" ? HeadRequestTimeout : RequestTimeout;

                if (AuthenticatorMappers != null)
                {
                    // All authenticator mappers run concurrently, and the first non-null result in
                    // enumeration order is used; if all return null the client has no
                    // authenticator.
                    client.Authenticator = (await Task.WhenAll(AuthenticatorMappers.Value.EmptyIfNull().Select(x => x.GetAuthenticatorAsync(mapperType)))).FirstOrDefault(x => x != null);
                }

                var resource = new RestRequest(serviceMethod);
                resource.AddHeader("cache-control", "no-cache");

                if (RestSerializerMappers != null)
                {
                    // Same first-non-null rule as the authenticator; a null outcome falls back to
                    // the default JSON serializer below.
                    resource.Serializer = (await Task.WhenAll(RestSerializerMappers.Value.EmptyIfNull().Select(x => x.GetSerializerAsync(mapperType)))).FirstOrDefault(x => x != null);
                }

                if (resource.Serializer == null)
                {
                    resource.Serializer = new DefaultJsonSerializer();
                }

                string queryString = null;

                if (body != null)
                {
                    // Only methods other than GET, OPTIONS and HEAD carry the body as content; for
                    // those three the body is flattened into query parameters instead.
                    if (serviceMethod != Method.GET && serviceMethod != Method.OPTIONS && serviceMethod != Method.HEAD)
                    {
                        var input = Encoding.Default.GetString(resource.Serializer.Serialize(body));

                        resource.AddBody(body);
                    }
                    else
                    {
                        IRestServiceQueryStringSerializer queryStringSerializer = null;

                        if (RestQueryStringSerializerMappers != null)
                        {
                            // Unlike the authenticator and serializer lookups, these mappers are
                            // awaited one at a time and the loop stops at the first non-null
                            // serializer.
                            foreach (var restQueryStringSerializerMapper in RestQueryStringSerializerMappers.Value.EmptyIfNull())
                            {
                                if ((queryStringSerializer = await restQueryStringSerializerMapper.GetQueryStringSerializer(mapperType)) != null)
                                {
                                    break;
                                }
                            }
                        }

                        if (queryStringSerializer == null)
                        {
                            queryStringSerializer = new DefaultRestServiceQueryStringSerializer();
                        }

                        var parts = queryStringSerializer.SerializeQueryString(body);

                        // The joined string only feeds the log line; the request itself gets its
                        // parameters from AddQueryParameter. For parts a=1 and b=2 the log shows
                        // "?a=1&b=2".
                        queryString = string.Join("&", parts.Select(part => $"{part.Key}={part.Value}"));

                        foreach (var part in parts)
                        {
                            resource.AddQueryParameter(part.Key, part.Value);
                        }
                    }
                }

                if (queryString != null) queryString = $"?{queryString}";

                string result = null;

                string uriWithResource = $"{method} {client.BaseUrl}{resource.Resource}{queryString}";

                _logger?.LogInformation("RestService : Started : " + uriWithResource);

                var resp = await client.Execute<TResponse>(resource);

                if (resp != null)
                {
                    try
                    {
                        if (resp.IsSuccess)
                        {
                            result = resp.Content;

                            _logger?.LogInformation($"RestService : Success : {uriWithResource}");
                        }
                        else
                        {
                            string statusDescription = resp.StatusDescription;

                            _logger?.LogInformation($"RestService : Fail : {uriWithResource} : {statusDescription}");

                            // When a JSON error body has a non-null "message" member, that text
                            // replaces the HTTP status description as the exception message.
                            if (resp.ContentType.Contains("json"))
                            {
                                dynamic errorResponse = JsonConvert.DeserializeObject(resp.Content);

                                if (errorResponse.message != null)
                                {
                                    statusDescription = errorResponse.message;
                                }
                            }

                            // This exception is raised inside the try, so the catch below wraps it
                            // as well; callers receive a "Fatal Error" exception whose inner
                            // exception holds this message.
                            throw new RestServiceException(statusDescription)
                            {
                                Content = resp.Content
                                , ContentType = resp.ContentType
                                , RawBytes = resp.RawBytes
                                , Headers = resp.Headers.ToDictionary(x => x.Key, x => x.Value)
                                , StatusCode = resp.StatusCode
                                , StatusDescription = resp.StatusDescription
                            };
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure while reading the response, including JSON parsing of the
                        // error body, is logged and rethrown with the response fields attached.
                        _logger?.LogError(e, e.Message);

                        throw new RestServiceException("Fatal Error", e)
                        {
                            Content = resp.Content
                            , ContentType = resp.ContentType
                            , RawBytes = resp.RawBytes
                            , Headers = resp.Headers.ToDictionary(x => x.Key, x => x.Value)
                            , StatusCode = resp.StatusCode
                            , StatusDescription = resp.StatusDescription
                        };
                    }
                }

                // A null response or a success with null Content yields null, since TResponse is a
                // reference type; otherwise the client's deserialized Data is returned.
                return result == null ? default(TResponse) : resp.Data;
            }
            finally
            {
                // The client is disposed whether the request succeeds or throws.
                if (client != null) client.Dispose();
            }
        }

        /// <summary>
        /// These static fields are shared by every instance, so changing them affects all later
        /// requests; values are 120 seconds and 5 seconds.
        /// </summary>
        public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(120);
        public static TimeSpan HeadRequestTimeout = TimeSpan.FromSeconds(5);
    }
}
