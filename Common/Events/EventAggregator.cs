using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Common.Events
{
    /// <summary>
    /// In-process publish and subscribe: every published event reaches the observers of its type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        public static IEventAggregator Default { get; } = new EventAggregator();

        private readonly ISubject<object> subject = Subject.Synchronize(new Subject<object>());

        public IObservable<TEvent> Observe<TEvent>()
        {
            return this.subject.OfType<TEvent>();
        }

        public void Publish<T>(T @event)
        {
            this.subject.OnNext(@event);
        }
    }
}
