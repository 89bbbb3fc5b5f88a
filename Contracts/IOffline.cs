/*
 * Contract for any command or model carrying a settable Offline flag.
 */
namespace Contracts
{
    public interface IOffline 
    {
        bool Offline { get; set; }
    }
}
