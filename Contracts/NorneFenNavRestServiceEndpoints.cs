/*
 * Relative request paths; NavapiCommands is the Base path plus one segment.
 */
namespace Contracts
{
    public class NorneFenNavRestServiceEndpoints
    {
        public const string Base = "api/beta/";

        public const string NavapiCommands = "api/beta/navapiCommands";
    }
}
