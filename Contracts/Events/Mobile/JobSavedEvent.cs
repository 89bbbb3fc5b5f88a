/*
 * Event holding the mobile JobModel that was saved.
 */
using Contracts.Models.Mobile;

namespace Contracts.Events.Mobile
{
    public class JobSavedEvent
    {
        public JobModel Job { get; set; }
    }
}
