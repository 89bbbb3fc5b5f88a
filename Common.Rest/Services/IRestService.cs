/*
 * Sends one HTTP request asynchronously and returns a response of a class type.
 */
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IRestService
    {
        Task<TResponse> RequestAsync<TResponse>(string method, System.Uri uri, object body = null) where TResponse : class, new();
    }
}
