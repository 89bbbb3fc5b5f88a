/*
 * Base for commands whose payload is a single settable entity of type T.
 */
namespace Common.Commands
{
	public abstract class EntityCommand<T>
	{
		public T Entity { get; set; }
	}
}
