/*
 * Update contract whose tare is a nullable decimal, unlike IJobStepDetailHasTare.
 */
namespace Contracts.Interfaces {
    public interface IUpdateJobStepDetailTare: IJobStepDetail {
        decimal? Tare { get; set; }
    }
}
