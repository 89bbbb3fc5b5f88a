/*
 * Stored result of the weight capture step, with a non-nullable flag and weights, plus GPS text
 * that is declared here rather than inherited from a location-based step.
 */
using System;
using Contracts.Interfaces;

namespace Contracts.Models.Mobile
{
    [Serializable]
    public class WeightCaptureJobStepDetailModel : JobStepDetailModel, IJobStepDetailHasTare, IJobStepDetailHasContainerWeight
    {
        public bool IncludesContainerWeight { get; set; }
        public decimal Tare { get; set; }
        public decimal WeightExcludingContainer { get; set; }
        public string GpsCoordinates { get; set; }
    }  
}
