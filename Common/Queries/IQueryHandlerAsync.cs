/*
 * Asynchronous handler that maps one query type to a task of its result.
 */
using System.Threading.Tasks;

namespace Common.Queries
{
	public interface IQueryHandlerAsync<in TQuery, TResult>
	{
		Task<TResult> HandleAsync(TQuery query);
	}
}
