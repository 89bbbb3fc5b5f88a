/*
 * Contracts for handlers that execute one command type, with or without returning a response.
 */
namespace Common.Commands
{
	public interface ICommandHandler<in T>
	{
		void Execute(T command);
	}

	public interface ICommandHandler<in T, out TResponse>
	{
		TResponse Execute(T command);
	}
}
