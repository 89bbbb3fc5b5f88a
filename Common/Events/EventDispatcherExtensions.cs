namespace Common.Events
{
    using System.Threading.Tasks;

    /// <summary>
    /// Dispatcher extensions.
    /// </summary>
    public static class EventDispatcherExtensions
    {
        /// <summary>
        /// Raise an event.
        /// </summary>
        /// <param name="dispatcher">Dispatcher instance.</param>
        /// <param name="event">Event instance.</param>
        public static void RaiseEvent(this IEventDispatcher dispatcher, object @event)
        {
            // Wraps an already built event, so it is created before any unit-of-work save.
            dispatcher.RaiseEvent(() => @event);
        }

        /// <summary>
        /// Raise an event.
        /// </summary>
        /// <param name="dispatcher">Dispatcher instance.</param>
        /// <param name="event">Event instance.</param>
        public static Task RaiseEventAsync(this IEventDispatcher dispatcher, object @event)
        {
            // Same as RaiseEvent: the event exists before any save runs.
            return dispatcher.RaiseEventAsync(() => @event);
        }
    }
}
