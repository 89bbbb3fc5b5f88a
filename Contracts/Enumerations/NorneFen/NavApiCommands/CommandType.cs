/*
 * Operations an external API command can request: insert, update, delete and resync.
 */
namespace Contracts.Enumerations.NorneFen.NavApiCommands
{
   public enum CommandType 
    {
        Insert,
        Update,
        Delete,
        ReSync
    }
}
