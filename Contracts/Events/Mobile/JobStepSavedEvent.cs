/*
 * Event pairing a job id with the saved step, typed by interface.
 */
using Contracts.Interfaces;

namespace Contracts.Events.Mobile
{
    public class JobStepSavedEvent
    {
        public string JobId { get; set; }
        public IJobStepDetail Step { get; set; }
    }
}
