/*
 * Contract exposing a readable and writable user name and password.
 */
namespace Contracts
{
    public interface IAuthentication
    {
        string UserName { get; set; }
        string Password { get; set; }       
    }
}
