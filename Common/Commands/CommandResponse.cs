/*
 * Wraps a sequence of validation results as a command response that enumerates them and reports
 * success when none of them is an error.
 */
namespace Common.Commands
{
    using Common.Validation;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Response of a dispatched command with its validation results.
    /// </summary>
    public class CommandResponse : ICommandResponse
    {
        public CommandResponse(IEnumerable<IValidationResult> validation)
        {
            this.Validation = validation;
        }

        public CommandResponse()
            : this (new IValidationResult[0])
        {
        }

        public IEnumerable<IValidationResult> Validation { get; }

        public bool Success
        {
            // Success is true for an empty sequence or one holding only warning-only results; a
            // single result with WarningOnly false makes it false.
            get => !this.Validation.Where(x => !x.WarningOnly).Any();
        }

        public IEnumerator<IValidationResult> GetEnumerator()
        {
            return this.Validation.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Validation.GetEnumerator();
        }
    }
}
