/*
 * Untyped query-and-result pair; both properties are settable and start null.
 */
namespace Common.Events
{
    public class QueryDispatched
    {
        public object Query { get; set; }
        public object Result { get; set; }
    }
}
