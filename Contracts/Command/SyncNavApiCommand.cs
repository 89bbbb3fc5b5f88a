/*
 * Declares a command class that has no members of its own.
 */
using Contracts.Enumerations;
using Contracts.Models.NorneFen.NavApiCommands;
using Contracts.Models.NorneFen.TransportBookings;

namespace Contracts.Command
{
    public class SyncNavApiCommand
    {     
    }
}
