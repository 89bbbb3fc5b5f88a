using System;

namespace Common.Events
{
    /// <summary>
    /// Untyped form carrying a command whose dispatch threw.
    /// </summary>
    public class CommandException
    {
        public object Command { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Represents an event with a command and the exception its dispatch threw.
    /// </summary>
    /// <typeparam name="TCommand">Type of command object.</typeparam>
    public class CommandException<TCommand>
    {
        public TCommand Command { get; set; }
        public Exception Exception { get; set; }

        public CommandException(TCommand command, Exception exception)
        {
            this.Command = command;
            this.Exception = exception;
        }
    }
}
