namespace Common.Events
{
    /// <summary>
    /// Represents an event with query and result object.
    /// </summary>
    /// <typeparam name="TQuery">Type of query object.</typeparam>
    /// <typeparam name="TResult">Type of result object.</typeparam>
    public class QueryDispatched<TQuery, TResult>
    {
        public TQuery Query { get; set; }
        public TResult Result { get; set; }

        /// <summary>
        /// Pairs a dispatched query with the result it produced.
        /// </summary>
        public QueryDispatched(TQuery query, TResult result)
        {
            this.Query = query;
            this.Result = result;
        }
    }
}
