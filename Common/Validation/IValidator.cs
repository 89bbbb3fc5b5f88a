/*
 * Synchronously validates an argument of one type into validation results.
 */
using System.Collections.Generic;

namespace Common.Validation
{
	public interface IValidator<in TValidatee> 
	{
		IEnumerable<IValidationResult> Validate(TValidatee argument);
	}
}
