using System.Collections.Generic;

namespace Common.Validation
{
  public static class ValidationCommandExtensions
	{
		/// <summary>
		/// Runs each validator on the same argument and joins their results in order. Empty
		/// validators give an empty list.
		/// </summary>
		public static IEnumerable<IValidationResult> GetResults<T, TK>(this IEnumerable<T> validators, TK argument) where T : IValidator<TK>
		{
			var result = new List<IValidationResult>();
			foreach (T validator in validators)
			{
			  result.AddRange(validator.Validate(argument));
			}
			return result;
		}

	}
}
