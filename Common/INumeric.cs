/*
 * Defines a contract for types that expose a readable and writable Number property.
 */
namespace Common
{
    public interface INumeric
    {
        Number Numeric { get; set; }
    }
}
