/*
 * Synchronous handler that maps one query type to its result.
 */
namespace Common.Queries
{
	public interface IQueryHandler<in TQuery, out TResult>
	{
		TResult Handle(TQuery query);
	}
}
