/*
 * Runs a function chosen by name with any number of parameters, synchronously or asynchronously,
 * returning a FunctionResult.
 */
using System.Threading.Tasks;

namespace Common.Commands
{
	public interface IFunctionDispatcher
	{
		FunctionResult Execute(string functionName, params FunctionParameter[] parameters);
		Task<FunctionResult> ExecuteAsync(string functionName, params FunctionParameter[] parameters);
	}
}
