/*
 * Read-only contract exposing a user id, user name and driver number.
 */
namespace Contracts
{
    public interface IUserAccessor
    {
       string UserId { get; }
       string UserName { get; }
       string DriverNumber { get; }
    }
}
