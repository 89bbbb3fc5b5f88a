/*
 * Publishes events and exposes an observable stream per event type for subscribers.
 */
using System;

namespace Common.Events
{
	public interface IEventAggregator
	{
		IObservable<TEvent> Observe<TEvent>();
		void Publish<T>(T @event);
	}
}
