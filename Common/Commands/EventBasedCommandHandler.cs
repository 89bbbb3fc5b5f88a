/*
 * Base for one-argument command handlers that receive an event dispatcher through the constructor;
 * subclasses supply Execute.
 */
using Common.Events;

namespace Common.Commands
{
	public abstract class EventBasedCommandHandler<T> : ICommandHandler<T>
	{
		protected IEventDispatcher Events;

		public abstract void Execute(T command);

		protected EventBasedCommandHandler(IEventDispatcher events)
		{
			Events = events;
		}
	}
}
