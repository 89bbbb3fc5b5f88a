/*
 * Gives an item a settable integer Index.
 */
namespace Common
{
    public interface IOrderable
    {
        int Index { get; set; }
    }
}
