/*
 * Lets one command expose several inner commands as an object array.
 */
namespace Common.Commands
{
	public interface IBulkCommand
	{
		object[] GetCommands();
	}
}
