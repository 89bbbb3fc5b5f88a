/*
 * Handles one raised event of type T, returning a task to await.
 */
using System.Threading.Tasks;

namespace Common.Events
{
	public interface IEventHandlerAsync<in T> 
	{
		Task HandleAsync(T raisedEvent);
	}
}
