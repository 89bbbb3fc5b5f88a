/*
 * A plain holder for two integer counts and an untyped result value.
 */
namespace Common.Commands
{
    public class FunctionResult
    {
        public int Affected { get; set; }

        public object Result { get; set; }

        public int Returned { get; set; }
    }
}
