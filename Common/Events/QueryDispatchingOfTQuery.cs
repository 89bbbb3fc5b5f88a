namespace Common.Events
{
    /// <summary>
    /// Represents an event with query that is about to be dispatched.
    /// </summary>
    /// <typeparam name="TQuery">Type of query object.</typeparam>
    public class QueryDispatching<TQuery>
    {
        public TQuery Query { get; set; }

        /// <summary>
        /// Sets the query that is about to be dispatched.
        /// </summary>
        public QueryDispatching(TQuery query)
        {
            this.Query = query;
        }

        /// <summary>
        /// Parameterless form, which leaves Query at its default.
        /// </summary>
        public QueryDispatching()
        {
        }
    }
}
