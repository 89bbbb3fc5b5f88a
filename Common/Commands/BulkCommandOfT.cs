namespace Common.Commands
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a command that wraps a group of commands to be executed in bulk.
    /// </summary>
    public class BulkCommand<T> : IBulkCommand
    {
        /// <summary>
        /// Typed set of commands; a null value makes GetCommands throw.
        /// </summary>
        public IEnumerable<T> Commands { get; set; }

        /// <summary>
        /// Each call enumerates Commands again and boxes any value types.
        /// </summary>
        public object[] GetCommands() => this.Commands.Cast<object>().ToArray();
    }
}
