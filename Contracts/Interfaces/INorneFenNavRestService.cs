/*
 * Contract for building HTTP requests against a string endpoint, with or without an instance of T,
 * and for sending them, returning either the raw response or a result mapped to T by a supplied
 * function.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Contracts.Interfaces
{
    public interface INorneFenNavRestService
    {
        Task<HttpRequestMessage> CreateRequestMessage<T>(T instance, HttpMethod httpMethod, string endpoint);
        Task<HttpRequestMessage> CreateRequestMessage(HttpMethod httpMethod, string endpoint);
        Task<HttpResponseMessage> ExecuteAsync(HttpRequestMessage request);
        Task<T> ExecuteAsync<T>(HttpRequestMessage request, Func<object, T> mapping);

    }
}
