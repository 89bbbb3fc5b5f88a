/*
 * Runs DataAnnotations attribute validation on an object and converts each failure into this
 * project's ValidationResult.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Common.Validation
{
  public sealed class DataAnnotationValidator : IValidator<object>
  {
		public IEnumerable<IValidationResult> Validate( object argument )
		{
			var validationContext = new ValidationContext( argument );
			var annotationValidationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
		  var validationResults = new List<IValidationResult>();
			// The final true validates every property, not only the required ones.
			if ( !Validator.TryValidateObject( argument, validationContext, annotationValidationResults, true ) )
			{
				foreach ( var validationResult in annotationValidationResults )
				{
					// A failure with no member names becomes one general result. A failure naming
					// two members becomes two results with the same message.
					if ( !validationResult.MemberNames.Any() )
					{
						validationResults.Add( new ValidationResult( validationResult.ErrorMessage ) );
					}
					else
					{
						foreach ( var memberName in validationResult.MemberNames )
						{
							validationResults.Add( new ValidationResult( memberName, validationResult.ErrorMessage ) );
						}
					}
				}
			}

			// A valid object gives an empty list, never null.
			return validationResults;
		}
	}
}
