/*
 * Adds a non-nullable container weight flag and weight to the step contract.
 */
namespace Contracts.Interfaces {
    public interface IJobStepDetailHasContainerWeight : IJobStepDetail {
        bool IncludesContainerWeight { get; set; }
        decimal WeightExcludingContainer { get; set; }
    }
}
