using System.Collections.Generic;
using Common.Validation;

namespace Common.Events
{
    /// <summary>
    /// Untyped form carrying a command and the validation results that stopped it.
    /// </summary>
    public class CommandValidationError
    {
        public object Command { get; set; }
        public IEnumerable<IValidationResult> Results { get; set; }
    }

    /// <summary>
    /// Represents an event with a command and the validation results that stopped it.
    /// </summary>
    /// <typeparam name="TCommand">Type of command object.</typeparam>
    public class CommandValidationError<TCommand>
    {
        public TCommand Command { get; set; }
        public IEnumerable<IValidationResult> Results { get; set; }

        public CommandValidationError(TCommand command, IEnumerable<IValidationResult> results)
        {
            this.Command = command;
            this.Results = results;
        }
    }
}
