/*
 * Adds one helper per HTTP verb to IRestService. Each helper forwards its verb name, the target
 * URI and the optional body to RequestAsync and returns that task unchanged, so all request
 * behaviour comes from the IRestService implementation. TResponse must be a class with a
 * parameterless constructor. The body defaults to null and is passed on for every verb, including
 * GET and HEAD.
 */
using core = System;

namespace Common.Services
{
    public static class IRestServiceExtensions
    {
        /// <summary>
        /// Upper-case verb names passed to RequestAsync as the method string.
        /// </summary>
        const string GET = "GET";
        const string POST = "POST";
        const string PUT = "PUT";
        const string DELETE = "DELETE";
        const string PATCH = "PATCH";
        const string HEAD = "HEAD";

        /// <summary>
        /// The URI is handed on as given; any base address or query string must already be part of
        /// it.
        /// </summary>
        public static System.Threading.Tasks.Task<TResponse> GetAsync<TResponse>(this IRestService service, core::Uri uri, object body = null)
            where TResponse : class, new()
        {
            return service.RequestAsync<TResponse>(GET, uri, body);
        }

        /// <summary>
        /// A HEAD response has no body, so what TResponse holds depends on RequestAsync.
        /// </summary>
        public static System.Threading.Tasks.Task<TResponse> HeadAsync<TResponse>(this IRestService service, core::Uri uri, object body = null)
            where TResponse : class, new()
        {
            return service.RequestAsync<TResponse>(HEAD, uri, body);
        }

        public static System.Threading.Tasks.Task<TResponse> PostAsync<TResponse>(this IRestService service, core::Uri uri, object body = null)
            where TResponse : class, new()
        {
            return service.RequestAsync<TResponse>(POST, uri, body);
        }

        public static System.Threading.Tasks.Task<TResponse> PutAsync<TResponse>(this IRestService service, core::Uri uri, object body = null)
            where TResponse : class, new()
        {
            return service.RequestAsync<TResponse>(PUT, uri, body);
        }

        public static System.Threading.Tasks.Task<TResponse> DeleteAsync<TResponse>(this IRestService service, core::Uri uri, object body = null)
            where TResponse : class, new()
        {
            return service.RequestAsync<TResponse>(DELETE, uri, body);
        }

        /// <summary>
        /// PATCH is passed through like the others; no partial-update format is applied here.
        /// </summary>
        public static System.Threading.Tasks.Task<TResponse> PatchAsync<TResponse>(this IRestService service, core::Uri uri, object body = null)
            where TResponse : class, new()
        {
            return service.RequestAsync<TResponse>(PATCH, uri, body);
        }
    }
}
