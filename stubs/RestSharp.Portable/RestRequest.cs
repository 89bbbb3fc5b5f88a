// Stand-in for RestSharp.Portable 3.x (RestSharp.Portable.Core): RestRequest and the request and header helpers that Common.Rest and Mobile call.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RestSharp.Portable
{
    /// <summary>
    /// A request whose parts are sent by RestClient.Execute.
    /// </summary>
    public class RestRequest : IRestRequest
    {
        public RestRequest(Method method)
        {
            Method = method;
        }

        public Method Method { get; }

        /// <summary>
        /// Path relative to the client's BaseUrl; empty means BaseUrl itself.
        /// </summary>
        public string Resource { get; set; }

        public ISerializer Serializer { get; set; }

        public object Body { get; set; }

        public IList<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();

        public IList<KeyValuePair<string, string>> QueryParameters { get; } = new List<KeyValuePair<string, string>>();
    }

    public static class RestRequestExtensions
    {
        public static IRestRequest AddHeader(this IRestRequest request, string name, object value)
        {
            request.Headers.Add(new KeyValuePair<string, string>(name, Text(value)));
            return request;
        }

        /// <summary>
        /// Replaces every header of that name, compared without case.
        /// </summary>
        public static IRestRequest AddOrUpdateHeader(this IRestRequest request, string name, object value)
        {
            for (var i = request.Headers.Count - 1; i >= 0; i--)
            {
                if (string.Equals(request.Headers[i].Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    request.Headers.RemoveAt(i);
                }
            }

            return request.AddHeader(name, value);
        }

        /// <summary>
        /// The body is serialized with the request's Serializer when the request is sent.
        /// </summary>
        public static IRestRequest AddBody(this IRestRequest request, object body)
        {
            request.Body = body;
            return request;
        }

        /// <summary>
        /// Name and value are URL-encoded when the request is sent.
        /// </summary>
        public static IRestRequest AddQueryParameter(this IRestRequest request, string name, object value)
        {
            request.QueryParameters.Add(new KeyValuePair<string, string>(name, Text(value)));
            return request;
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public static class AuthHeaderUtilities
    {
        /// <summary>
        /// Replaces the message's Authorization header with the given value, e.g. "Bearer abc".
        /// </summary>
        public static void SetAuthorizationHeader(this IHttpRequestMessage request, AuthHeader header, string value)
        {
            request.Headers.Remove("Authorization");
            request.Headers.Add("Authorization", value);
        }
    }
}
