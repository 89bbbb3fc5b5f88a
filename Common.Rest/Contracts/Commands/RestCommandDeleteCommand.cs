/*
 * Delete command that adds nothing to its IdentityModel<object> base class.
 */
using Common.Data;

namespace Common.Contracts.Commands
{
    public class RestCommandDeleteCommand : IdentityModel<object>
    {
    }
}
