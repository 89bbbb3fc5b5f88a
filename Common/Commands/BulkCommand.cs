namespace Common.Commands
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a command that should be executed as a group.
    /// </summary>
    public class BulkCommand : IBulkCommand
    {
        /// <summary>
        /// Untyped set of commands; a null value makes GetCommands throw.
        /// </summary>
        public IEnumerable Commands { get; set; }

        /// <summary>
        /// Copies into a new array on each call, so later changes to Commands are not reflected.
        /// </summary>
        public object[] GetCommands() => this.Commands.Cast<object>().ToArray();
    }
}
