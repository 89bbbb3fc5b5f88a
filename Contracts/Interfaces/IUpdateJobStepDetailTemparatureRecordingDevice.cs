/*
 * Update contract holding a single temperature recording device string for a step.
 */
namespace Contracts.Interfaces {
    public interface IUpdateJobStepDetailTemparatureRecordingDevice : IJobStepDetail {
        string TemparatureRecordingDevice { get; set; }
    }
}
