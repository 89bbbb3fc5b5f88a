using Common.ContractTranslator;
using Contracts.Models.Mobile;

namespace Contracts.Interfaces {
    /// <summary>
    /// Represents a single step in the process of a job.
    /// </summary>
    public interface IJobStepDetailModel : IJobStepDetail {
        /// <summary>
        /// Marked for shallow cloning by the contract translator, so the job is referenced rather
        /// than deep copied.
        /// </summary>
        [ShallowClone(true)]
        JobListModel Job { get; set; }
    }
}
