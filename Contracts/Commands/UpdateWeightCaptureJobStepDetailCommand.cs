/*
 * Update command for the weight capture step: GPS text plus a nullable flag, tare and weight, so
 * each may be left unset.
 */
using Contracts.Commands;
using Contracts.Interfaces;

namespace Contracts.Commands
{
    public class UpdateWeightCaptureJobStepDetailCommand : UpdateJobStepDetailCommand, IUpdateJobStepDetailTare, IUpdateJobStepDetailGpsCoordinates, IUpdateJobStepDetailContainerWeight
    {
        public string GpsCoordinates { get; set; }

        public bool? IncludesContainerWeight { get; set; }

        public decimal? Tare { get; set; }

        public decimal? WeightExcludingContainer { get; set; }
    }
}
