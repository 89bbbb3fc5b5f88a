/*
 * Carries no data; dispatching its type is the whole request.
 */
namespace Common.Security.Claims
{
    public class CurrentUserQuery
    {
        
    }
}
