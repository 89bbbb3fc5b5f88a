/*
 * Wraps validation results as a command response that can also be enumerated as the results
 * themselves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Commands;

namespace Common.Validation
{
  public sealed class ValidationResponse : ICommandResponse, IEnumerable<IValidationResult>
  {
    public ValidationResponse( IEnumerable<IValidationResult> validation )
    {
      // The sequence is stored as given, so a lazy query runs again for every Success check and
      // every enumeration.
      Validation = validation;
    }

    public ValidationResponse()
    {
      Validation = new List<IValidationResult>();
    }

    public IEnumerable<IValidationResult> Validation { get; }

    /// <summary>
    /// Any entry at all makes Success false, whatever the entry contains.
    /// </summary>
    public bool Success => !Validation.Any();

    public IEnumerator<IValidationResult> GetEnumerator()
    {
      return Validation.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return Validation.GetEnumerator();
    }
  }
}
