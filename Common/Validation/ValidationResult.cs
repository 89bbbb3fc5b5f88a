/*
 * Holds one validation message, with an optional member name and warning flag. It also offers
 * helpers that hand a new list to a callback for filling and then return that list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Validation
{
	public class ValidationResult : IValidationResult
	{

		public ValidationResult()
		{
		}

		public ValidationResult( string memberName, string message )
		{
			MemberName = memberName;
			Message = message;
		}

		public ValidationResult( string message )
		{
			Message = message;
		}

		#region StaticCalls

		public string MemberName { get; set; }

		public string Message { get; set; }

		/// <summary>
		/// WarningOnly defaults to false, and none of the constructors set it.
		/// </summary>
		public bool WarningOnly { get; set; }

		/// <summary>
		/// The action adds results to the list it receives, and the filled list is returned once
		/// the action finishes.
		/// </summary>
		public static IEnumerable<IValidationResult> DoValidation( Action<IList<IValidationResult>> action )
		{
			var validation = new List<IValidationResult>();
			action( validation );

			return validation;
		}

		/// <summary>
		/// The list is returned only after the action's task completes, so results added after an
		/// await are kept.
		/// </summary>
		public static async Task<IEnumerable<IValidationResult>> DoValidationAsync( Func<IList<IValidationResult>, Task> action )
		{
			var validation = new List<IValidationResult>();
			await action( validation );

			return validation;
		}

		#endregion
	}

}
