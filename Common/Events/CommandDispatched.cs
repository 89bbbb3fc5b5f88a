using Common.Commands;

namespace Common.Events
{
    /// <summary>
    /// Untyped form carrying a dispatched command and its response.
    /// </summary>
    public class CommandDispatched
    {
        public object Command { get; set; }
        public object Result { get; set; }
    }

    /// <summary>
    /// Represents an event with a command that was dispatched without validation results.
    /// </summary>
    /// <typeparam name="TCommand">Type of command object.</typeparam>
    public class CommandDispatched<TCommand>
    {
        public TCommand Command { get; set; }

        public CommandDispatched(TCommand command)
        {
            this.Command = command;
        }
    }

    /// <summary>
    /// Pairs a dispatched command with the response it produced.
    /// </summary>
    /// <typeparam name="TCommand">Type of command object.</typeparam>
    /// <typeparam name="TResult">Type of response object.</typeparam>
    public class CommandDispatched<TCommand, TResult>
    {
        public TCommand Command { get; set; }
        public TResult Result { get; set; }

        public CommandDispatched(TCommand command, TResult result)
        {
            this.Command = command;
            this.Result = result;
        }
    }
}
