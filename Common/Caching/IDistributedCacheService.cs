/*
 * Declares an asynchronous distributed cache that stores and fetches objects either under an
 * explicit string key or keyed by a query object with its result type.
 */
using System;
using System.Threading.Tasks;

namespace Common.Caching
{
	public interface IDistributedCacheService
	{
		Task Cache(object o, System.Type type, string key, TimeSpan? slidingExpiration = default(TimeSpan?), TimeSpan? absoluteExpiration = default(TimeSpan?));
		/// <summary>
		/// Sliding and absolute expirations are optional and default to null when omitted.
		/// </summary>
		Task Cache<T, R>(T query, R result, TimeSpan? slidingExpiration = default(TimeSpan?), TimeSpan? absoluteExpiration = default(TimeSpan?)) where T : class;
		Task<object> Retrieve(string key);
		Task<object> Retrieve<T, R>(T query) where T : class;
	}
}
