/*
 * Describes one named parameter with its direction and value, and offers a factory method for each
 * of three directions.
 */
using System.Data;
// ReSharper disable InconsistentNaming

namespace Common.Commands
{
    public class FunctionParameter
    {
        public FunctionParameter(ParameterDirection direction, string name, object value)
        {
            Direction = direction;
            Name = name;
            Value = value;
        }

        public ParameterDirection Direction { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }

        public static FunctionParameter Input(string name, object value)
            => new FunctionParameter(ParameterDirection.Input, name, value);

        public static FunctionParameter InputOutput(string name, object value)
            => new FunctionParameter(ParameterDirection.InputOutput, name, value);

        /// <summary>
        /// Value starts as null, since an output parameter needs only its name.
        /// </summary>
        public static FunctionParameter Output(string name)
            => new FunctionParameter(ParameterDirection.Output, name, null);
    }
}
