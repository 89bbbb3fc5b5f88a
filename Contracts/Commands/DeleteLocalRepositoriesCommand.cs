/*
 * Command with only an Offline flag, which satisfies the IOffline interface.
 */
namespace Contracts.Commands
{
    public class DeleteLocalRepositoriesCommand : IOffline 
    {
        public bool Offline { get; set; }
    }
}
