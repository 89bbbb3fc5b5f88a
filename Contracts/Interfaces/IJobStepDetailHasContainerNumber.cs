/*
 * Adds container number and confirmation fields to the base step contract.
 */
namespace Contracts.Interfaces {
    public interface IJobStepDetailHasContainerNumber : IJobStepDetail {
        string ConfirmContainerNumber { get; set; }
        string ContainerNumber { get; set; }
    }
}
