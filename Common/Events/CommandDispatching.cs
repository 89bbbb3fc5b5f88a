namespace Common.Events
{
    /// <summary>
    /// Untyped form carrying a command about to run.
    /// </summary>
    public class CommandDispatching
    {
        public object Command { get; set; }
    }

    /// <summary>
    /// Represents an event with a command that is about to be dispatched.
    /// </summary>
    /// <typeparam name="TCommand">Type of command object.</typeparam>
    public class CommandDispatching<TCommand>
    {
        public TCommand Command { get; set; }

        public CommandDispatching(TCommand command)
        {
            this.Command = command;
        }
    }
}
