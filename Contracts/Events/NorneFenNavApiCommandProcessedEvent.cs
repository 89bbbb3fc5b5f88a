/*
 * IEvent wrapping one PatchModel, which carries an id, an entity tag and a Processed flag.
 */
using Common.Events;
using Contracts.Enumerations.NorneFen.NavApiCommands;
using Contracts.Models.NorneFen.NavApiCommands;

namespace Contracts.Events
{
    public class NorneFenNavApiCommandProcessedEvent: IEvent 
    {
        public PatchModel PatchModel { get; set; }
    }
}
