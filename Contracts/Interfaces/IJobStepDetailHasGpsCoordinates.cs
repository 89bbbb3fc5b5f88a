/*
 * Adds GPS coordinates and a radius, both held as strings, to steps.
 */
namespace Contracts.Interfaces {
    public interface IJobStepDetailHasGpsCoordinates : IJobStepDetail {
        string GpsCoordinates { get; set; }

        string GpsRadius { get; set; }
    }
}
