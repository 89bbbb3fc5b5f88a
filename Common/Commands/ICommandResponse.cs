/*
 * Describes a command's outcome as a success flag plus validation results, which the response also
 * enumerates directly; the generic form adds a typed result.
 */
using System.Collections.Generic;
using Common.Validation;

namespace Common.Commands
{
	public interface ICommandResponse : IEnumerable<IValidationResult>
	{
		IEnumerable<IValidationResult> Validation { get; }
		bool Success { get; }
	}


	public interface ICommandResponse<TResponse> : ICommandResponse
	{
		TResponse Response { get; }
	}
}
