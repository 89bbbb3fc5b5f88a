namespace Common.Events
{
    using Common.Commands;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Event dispatcher that does no operation on events.
    /// </summary>
    /// <remarks>
    /// Useful for tesing.
    /// </remarks>
    public class NoOpEventDispatcher : IEventDispatcher
    {
        /// <summary>
        /// Discards the event; the factory is never invoked.
        /// </summary>
        public void RaiseEvent(Func<object> eventFactory)
        {
        }

        public Task RaiseEventAsync(Func<object> eventFactory)
        {
            // Returns an already completed task, so awaiting it never blocks.
            return Task.FromResult(0);
        }
    }
}
