namespace Common.Events
{
    /// <summary>
    /// Published after each event, carrying the event that was dispatched.
    /// </summary>
    public class EventDispatched
    {
        public EventDispatched(object domainEvent)
        {
            this.Event = domainEvent;
        }

        public object Event { get; }
    }

    /// <summary>
    /// Marker of domain events.
    /// </summary>
    public interface IEvent
    {
    }
}
