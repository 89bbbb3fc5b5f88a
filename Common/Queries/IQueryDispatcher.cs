/*
 * Dispatches a query to get a result; the query argument defaults to null, and TQuery must have a
 * parameterless constructor.
 */
using System.Threading.Tasks;

namespace Common.Queries
{
	public interface IQueryDispatcher
	{
		TResult Dispatch<TQuery, TResult>(TQuery query = null) where TQuery : class, new();
		Task<TResult> DispatchAsync<TQuery, TResult>(TQuery query = null) where TQuery : class, new();
	}
}
