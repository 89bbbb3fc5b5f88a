/*
 * Step model hierarchy: the list model holds the fields shared by every step, JobStepDetailModel
 * adds nothing, and the location-based step adds GPS coordinates and a radius as strings. All
 * three classes are marked Serializable.
 */
using System;
using Common.Data;
using Contracts.Enumerations.Mobile;
using Contracts.Interfaces;

namespace Contracts.Models.Mobile
{
    [Serializable]
    public class JobStepDetailListModel : UniqueIdentityModel<string>, IJobStepDetailModel
    {
        public int Order { get; set; }

        public string Title { get; set; }
        public bool Completed { get; set; }
        public JobStepType Type { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public bool Deleted { get; set; }
        public string DeviceGpsLocation { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
        public DateTime? CompletedDate { get; set; }
        public JobListModel Job { get; set; }

        /// <summary>
        /// A System.Type reference, kept alongside the JobStepType enum in Type.
        /// </summary>
        public Type ResolvedType { get; set; }
    }

    [Serializable]
    public class JobStepDetailModel : JobStepDetailListModel { }

    [Serializable]
    public class LocationBasedJobStepDetail : JobStepDetailModel, IJobStepDetailHasGpsCoordinates
    {
        public string GpsCoordinates { get; set; }
        /// <summary>
        /// Radius is a string, like the coordinates.
        /// </summary>
        public string GpsRadius { get; set; }
    }
}
