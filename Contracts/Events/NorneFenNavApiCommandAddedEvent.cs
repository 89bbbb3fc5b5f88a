/*
 * IEvent wrapping one command GetModel from the NavApiCommands namespace.
 */
using Common.Events;
using Contracts.Models.NorneFen.NavApiCommands;

namespace Contracts.Events
{
    public class NorneFenNavApiCommandAddedEvent: IEvent 
    {
        public GetModel GetModel { get; set; }
    }
}
