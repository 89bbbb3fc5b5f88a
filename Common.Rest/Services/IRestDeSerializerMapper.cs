using Newtonsoft.Json;
using RestSharp.Portable;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Services
{
    /// <summary>
    /// Deserializer tied to the response content types it can read.
    /// </summary>
    public interface IRestServiceDeserializer : IDeserializer
    {
        /// <summary>
        /// Gets the content types, when set on the response message, that this instance supports to serialize.
        /// </summary>
        string[] ContentTypes { get; }
    }

    /// <summary>
    /// A service that maps an instance or type to a set of <see cref="IRestServiceDeserializer"/> that are to be used to serialize request body and to determine how to set the Content-Type request header.
    /// </summary>
    public interface IRestDeSerializerMapper
    {
        /// <summary>
        /// Gets the set of <see cref="IRestServiceDeserializer"/> for the specified instance of type.
        /// </summary>
        /// <param name="obj">An instance or type.</param>
        Task<IEnumerable<IRestServiceDeserializer>> GetDeSerializersAsync(object obj);
    }
}
