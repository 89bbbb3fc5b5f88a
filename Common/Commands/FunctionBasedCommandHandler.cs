/*
 * Adds a function dispatcher to the event-based handler base, so subclasses receive both
 * dispatchers through the constructor and still implement Execute.
 */
using Common.Events;

namespace Common.Commands
{
	public abstract class FunctionBasedCommandHandler<TCommand>
		: EventBasedCommandHandler<TCommand>
	{
		protected IFunctionDispatcher Functions;

		protected FunctionBasedCommandHandler(IEventDispatcher events, IFunctionDispatcher functions)
			: base(events)
		{
			Functions = functions;
		}
	}
}
