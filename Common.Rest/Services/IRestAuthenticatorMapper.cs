using RestSharp.Portable;
using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// A service that maps an instance or type to an <see cref="IAuthenticator"/> to be used for access to the Web API resource/endpoint.
    /// </summary>
    public interface IRestAuthenticatorMapper
    {
        /// <summary>
        /// Gets the <see cref="IAuthenticator"/> for the specified instance of type.
        /// </summary>
        /// <param name="obj">An instance or type.</param>
        Task<IAuthenticator> GetAuthenticatorAsync(object obj);
    }
}
