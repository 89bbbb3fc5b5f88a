/*
 * Account model class that declares no members of its own.
 */
using Common.Data;

namespace Common.Contracts.Accounts
{
    public class AccountModel
    {
    }
}
