/*
 * Handles one raised event of type T synchronously, returning nothing.
 */
namespace Common.Events
{
	public interface IEventHandler<in T>
	{
		void Handle(T raisedEvent);
	}
}
