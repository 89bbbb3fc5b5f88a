using System.Threading.Tasks;

namespace Common.Commands
{
	/// <summary>
	/// Contravariant, so a handler for a base command type also accepts derived commands.
	/// </summary>
	public interface ICommandHandlerAsync<in T>
	{
		Task ExecuteAsync(T command);
	}

	public interface ICommandHandlerAsync<in T, TResponse>
	{
		Task<TResponse> ExecuteAsync(T command);
	}
}
