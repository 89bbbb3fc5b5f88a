using System;

namespace Common.Queries
{
	/// <summary>
	/// Carries per-handler cache settings; expiry values are nullable so each can be left unset.
	/// </summary>
	public interface ICachingQueryHandler
	{
		/// <summary>
		///  A flag to determine whether the query should be cached, depending on the
		///  current query state (i.e. do not cache when paging).
		/// </summary>
		/// <param name="query">The current query</param>
		/// <returns>true if the query is to be cached; false if not</returns>
		bool AllowCache(object query);

		TimeSpan? AbsoluteExpirationRelativeToNow { get; }
		DateTimeOffset? AbsoluteExpiration { get; }
		TimeSpan? SlidingExpiration { get; }
		/// <summary>
		/// Tells the caller whether concurrent execution of this handler is permitted.
		/// </summary>
		bool AllowConcurrency { get; }
	}
}
