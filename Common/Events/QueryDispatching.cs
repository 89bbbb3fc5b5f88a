/*
 * Untyped holder for a query object, settable and initially null.
 */
namespace Common.Events
{
    public class QueryDispatching
    {
        public object Query { get; set; }
    }
}
