/*
 * Adds a temperature recording device string to the step contract.
 */
namespace Contracts.Interfaces {
    public interface IJobStepDetailHasTemperatureRecordingDevice : IJobStepDetail {
        string TemperatureRecordingDevice { get; set; }
    }
}
