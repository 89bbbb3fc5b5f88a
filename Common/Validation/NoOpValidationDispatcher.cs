/*
 * Accepts any object as valid. Each call returns a new empty result list, so Success checks always
 * pass.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Validation
{
	public class NoOpValidationDispatcher : IValidationDispatcher
	{
		public IEnumerable<IValidationResult> Validate(object obj)
		{
			return new List<IValidationResult>();
		}

	  public Task<IEnumerable<IValidationResult>> ValidateAsync(object obj)
		{
			return Task.FromResult<IEnumerable<IValidationResult>>(new List<IValidationResult>());
		}
	}
}
