/*
 * Pairs a command's result value with its validation results; enumeration yields the validation
 * results, and success depends only on them, never on the value.
 */
namespace Common.Commands
{
    using Common.Validation;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Response of a dispatched command with a result value and its validation results.
    /// </summary>
    public class CommandResponse<TResponse> : ICommandResponse<TResponse>
    {
        public CommandResponse(TResponse response, IEnumerable<IValidationResult> validation)
        {
            this.Validation = validation;
            this.Response = response;
        }

        /// <summary>
        /// Defaults to an empty validation array, so Success starts true.
        /// </summary>
        public CommandResponse(TResponse response)
            : this(response, new IValidationResult[0])
        {
        }

        public IEnumerable<IValidationResult> Validation { get; }

        public bool Success
        {
            // Any result with WarningOnly false makes Success false; warnings alone, or no
            // results, leave it true even when Response is default.
            get => !this.Validation.Where(x => !x.WarningOnly).Any();
        }

        public TResponse Response { get; }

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
