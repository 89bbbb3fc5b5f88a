// Stand-in for RestSharp.Portable 3.x (RestSharp.Portable.Core): the request, response, serializer and authenticator contracts that Common.Rest and Mobile use.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace RestSharp.Portable
{
    /// <summary>
    /// The HTTP method of a request; its name is the verb sent.
    /// </summary>
    public enum Method
    {
        GET,
        POST,
        PUT,
        DELETE,
        HEAD,
        OPTIONS,
        PATCH
    }

    /// <summary>
    /// A client that executes requests; handed to authenticators and HTTP client factories.
    /// </summary>
    public interface IRestClient
    {
    }

    /// <summary>
    /// One request: method, resource relative to the client's BaseUrl, headers, query parameters
    /// and a body written through Serializer.
    /// </summary>
    public interface IRestRequest
    {
        Method Method { get; }

        string Resource { get; }

        ISerializer Serializer { get; set; }

        object Body { get; set; }

        IList<KeyValuePair<string, string>> Headers { get; }

        IList<KeyValuePair<string, string>> QueryParameters { get; }
    }

    /// <summary>
    /// The reply to a request, read in full.
    /// </summary>
    public interface IRestResponse
    {
        HttpStatusCode StatusCode { get; }

        string StatusDescription { get; }

        bool IsSuccess { get; }

        /// <summary>
        /// The media type of the body, empty when the reply has none.
        /// </summary>
        string ContentType { get; }

        byte[] RawBytes { get; }

        string Content { get; }

        IHttpHeaders Headers { get; }
    }

    /// <summary>
    /// A reply whose body was read as T by the deserializer registered for its content type.
    /// </summary>
    public interface IRestResponse<T> : IRestResponse
    {
        T Data { get; }
    }

    /// <summary>
    /// Writes a request body.
    /// </summary>
    public interface ISerializer
    {
        string ContentType { get; set; }

        byte[] Serialize(object obj);
    }

    /// <summary>
    /// Reads a response body.
    /// </summary>
    public interface IDeserializer
    {
        T Deserialize<T>(IRestResponse response);
    }

    /// <summary>
    /// The HTTP client that sends a request; handed to authenticators.
    /// </summary>
    public interface IHttpClient
    {
    }

    /// <summary>
    /// The HTTP message about to be sent.
    /// </summary>
    public interface IHttpRequestMessage
    {
        IHttpHeaders Headers { get; }
    }

    /// <summary>
    /// The HTTP message received.
    /// </summary>
    public interface IHttpResponseMessage
    {
        HttpStatusCode StatusCode { get; }
    }

    /// <summary>
    /// Headers of an HTTP message, each name with its values.
    /// </summary>
    public interface IHttpHeaders : IEnumerable<KeyValuePair<string, IEnumerable<string>>>
    {
        bool Contains(string name);

        void Add(string name, string value);

        bool Remove(string name);
    }

    /// <summary>
    /// Adds credentials to requests before they go out (on the rest request, then on the HTTP
    /// message) and answers challenges in responses.
    /// </summary>
    public interface IAuthenticator
    {
        bool CanPreAuthenticate(IRestClient client, IRestRequest request, ICredentials credentials);

        bool CanPreAuthenticate(IHttpClient client, IHttpRequestMessage request, ICredentials credentials);

        bool CanHandleChallenge(IHttpClient client, IHttpRequestMessage request, ICredentials credentials, IHttpResponseMessage response);

        Task PreAuthenticate(IRestClient client, IRestRequest request, ICredentials credentials);

        Task PreAuthenticate(IHttpClient client, IHttpRequestMessage request, ICredentials credentials);

        Task HandleChallenge(IHttpClient client, IHttpRequestMessage request, ICredentials credentials, IHttpResponseMessage response);
    }

    /// <summary>
    /// Which authorization header an authenticator sets.
    /// </summary>
    public enum AuthHeader
    {
        /// <summary>
        /// The Authorization header.
        /// </summary>
        Www
    }
}
