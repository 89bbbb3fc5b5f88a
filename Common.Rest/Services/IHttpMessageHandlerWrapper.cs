/*
 * Contracts for wrapping an HttpMessageHandler in another handler, and for fetching the wrappers
 * that apply to a given object.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IHttpMessageHandlerWrapper
    {
        HttpMessageHandler WrapHttpMessageHandler(HttpMessageHandler handler);
    }

    public interface IHttpMessageHandlerWrapperFactory
    {
        Task<IHttpMessageHandlerWrapper[]> GetWrappersAsync(object obj);
    }
}
