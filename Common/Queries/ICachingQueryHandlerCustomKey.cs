/*
 * Lets a query handler build its own cache key string from a query.
 */
namespace Common.Queries
{
	public interface ICachingQueryHandlerCustomKey
	{
		string MakeCustomKey(object query);
	}
}
