/*
 * Pairs a job id with one step list model for an offline job update.
 */
using Contracts.Models.Mobile;

namespace Contracts.Commands
{
    public class UpdateOfflineJobWithStepCommand
    {
        public string JobId { get; set; }
        public JobStepDetailListModel JobStep { get; set; }
    }
}
