/*
 * Adds a non-nullable decimal tare value to the step contract.
 */
namespace Contracts.Interfaces {
    public interface IJobStepDetailHasTare : IJobStepDetail {
        decimal Tare { get; set; }
    }
}
