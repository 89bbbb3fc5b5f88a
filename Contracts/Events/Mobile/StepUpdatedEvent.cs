/*
 * Event carrying only the id of the job concerned.
 */
namespace Contracts.Events.Mobile
{
    public class StepUpdatedEvent
    {
        public string JobId { get; set; }     
    }
}
