namespace Common.Events
{
    /// <summary>
    /// Represents an event for an updated object of type T.
    /// </summary>
    /// <typeparam name="T">Type of object.</typeparam>
    public class Updated<T> : EntityBaseEvent<T>
    {
        /// <summary>
        /// Passes the updated item to the base event unchanged.
        /// </summary>
        public Updated(T item)
            : base(item)
        {
        }
    }
}
