/*
 * Raises an event supplied through a factory delegate, synchronously or asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace Common.Events
{
	public interface IEventDispatcher
	{
		void RaiseEvent(Func<object> eventFactory);
		Task RaiseEventAsync(Func<object> eventFactory);
	}
}
