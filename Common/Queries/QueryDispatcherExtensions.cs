using System.Threading.Tasks;
using Common.Commands;

namespace Common.Queries
{
    /// <summary>
    /// drop-dead simple extensions for fetching stuff by Id.
    /// </summary>
    public static class QueryDispatcherExtensions
    {                
        /// <summary>
        ///  handles a query specifically designed for fetching records by their Id.
        /// </summary>
        /// <typeparam name="TResult">The type of the result expected from the query.</typeparam>
        /// <param name="dispatcher"></param>
        /// <param name="id">The Id of the object to be fetched</param>
        /// <returns>An object of type TResult fetched by its Id.</returns>
        public static Task<TResult> FetchByIdAsync<TResult>(this IQueryDispatcher dispatcher, object id)
            => dispatcher.DispatchAsync<FetchByIdQuery, TResult>(new FetchByIdQuery {Id = id});

        /// <summary>
        ///  handles a query specifically designed for fetching records by their Id.
        /// </summary>
        /// <typeparam name="TResult">The type of the result expected from the query.</typeparam>
        /// <param name="dispatcher"></param>
        /// <param name="id">The Id of the object to be fetched</param>
        /// <returns>An object of type TResult fetched by its Id.</returns>
        public static TResult FetchById<TResult>(this IQueryDispatcher dispatcher, object id)
            => dispatcher.Dispatch<FetchByIdQuery, TResult>(new FetchByIdQuery {Id = id});
    }    
}
