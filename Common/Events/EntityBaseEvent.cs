namespace Common.Events
{
    /// <summary>
    /// Base of the events that carry the entity they are about.
    /// </summary>
    /// <typeparam name="T">Type of object.</typeparam>
    public abstract class EntityBaseEvent<T>
    {
        protected EntityBaseEvent(T item)
        {
            this.Item = item;
        }

        public T Item { get; }
    }

    /// <summary>
    /// Represents an event for a created object of type T.
    /// </summary>
    public class Created<T> : EntityBaseEvent<T>
    {
        public Created(T item)
            : base(item)
        {
        }
    }

    /// <summary>
    /// Represents an event for a deleted object of type T.
    /// </summary>
    public class Deleted<T> : EntityBaseEvent<T>
    {
        public Deleted(T item)
            : base(item)
        {
        }
    }
}
