/*
 * One validation message tied to a member name, possibly only a warning.
 */
namespace Common.Validation
{
	public interface IValidationResult
	{
		string MemberName { get; set; }
		string Message { get; set; }
		bool WarningOnly { get; set; }
	}
}
