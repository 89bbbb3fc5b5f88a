/*
 * Update contract carrying GPS coordinates only, without the radius field.
 */
namespace Contracts.Interfaces {
    public interface IUpdateJobStepDetailGpsCoordinates : IJobStepDetail {
        string GpsCoordinates { get; set; }
    }
}
