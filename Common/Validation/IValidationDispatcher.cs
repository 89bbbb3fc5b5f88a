/*
 * Validates any object, synchronously or asynchronously, returning a sequence of validation
 * results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Validation
{
	public interface IValidationDispatcher
	{
		IEnumerable<IValidationResult> Validate(object obj);
		Task<IEnumerable<IValidationResult>> ValidateAsync(object obj);
	}
}
