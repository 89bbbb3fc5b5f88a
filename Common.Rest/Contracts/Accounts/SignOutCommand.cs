/*
 * Declares an empty sign-out command class that carries no data.
 */
namespace Common.Contracts.Accounts
{
    public class SignOutCommand
    {
    }
}
