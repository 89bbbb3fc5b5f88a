using Newtonsoft.Json;
using RestSharp.Portable;
using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// A service that maps an instance or type to a <see cref="ISerializer"/> that is to be used for serialization of the request body.
    /// </summary>
    public interface IRestSerializerMapper
    {
        /// <summary>
        /// Gets the <see cref="ISerializer"/> for the specified instance of type.
        /// </summary>
        /// <param name="obj">An instance or type.</param>
        Task<ISerializer> GetSerializerAsync(object obj);
    }
}
