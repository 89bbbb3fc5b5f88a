/*
 * Asynchronously validates an argument of one type into validation results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Validation
{
	public interface IValidatorAsync<in TValidatee> 
	{
		Task<IEnumerable<IValidationResult>> ValidateAsync(TValidatee argument);
	}
}
