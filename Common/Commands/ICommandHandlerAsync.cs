using System.Threading.Tasks;
using Common.Validation;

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

	/// <summary>
	/// A handler that also validates the commands it executes.
	/// </summary>
	public interface ICommandAndValidationHandlerAsync<in T> : ICommandHandlerAsync<T>, IValidatorAsync<T>
	{
	}
}
