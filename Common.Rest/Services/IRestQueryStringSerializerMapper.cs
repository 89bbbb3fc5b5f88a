using RestSharp.Portable;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Services
{
    public interface IRestServiceQueryStringSerializer
    {
        /// <summary>
        /// Produces the query string entries for a query object.
        /// </summary>
        IEnumerable<QueryStringItem> SerializeQueryString(object query);
    }

    /// <summary>
    /// A service that maps an instance or type to a <see cref="IRestServiceQueryStringSerializer"/> that is to be used to serialize the query string.
    /// </summary>
    public interface IRestQueryStringSerializerMapper
    {
        /// <summary>
        /// Gets the <see cref="IRestServiceQueryStringSerializer"/> for the specified instance of type.
        /// </summary>
        /// <param name="obj">An instance or type.</param>
        Task<IRestServiceQueryStringSerializer> GetQueryStringSerializer(object obj);
    }
}
