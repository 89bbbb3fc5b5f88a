/*
 * Update contract carrying seal number and confirmation fields for a step.
 */
namespace Contracts.Interfaces {
    public interface IUpdateJobStepDetailSealNumber : IJobStepDetail {
        string ConfirmSealNumber { get; set; }
        string SealNumber { get; set; }
    }
}
