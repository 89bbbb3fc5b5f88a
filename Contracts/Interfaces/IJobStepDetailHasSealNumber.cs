/*
 * Adds seal number and confirmation fields to the base step contract.
 */
using Common.Data;

namespace Contracts.Interfaces {
    public interface IJobStepDetailHasSealNumber : IJobStepDetail {
        string ConfirmSealNumber { get; set; }
        string SealNumber { get; set; }
    }
}
