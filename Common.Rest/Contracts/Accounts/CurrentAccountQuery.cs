/*
 * Declares an empty query class that has no properties or methods.
 */
namespace Common.Contracts.Accounts
{
    public class CurrentAccountQuery
    {
    }
}
