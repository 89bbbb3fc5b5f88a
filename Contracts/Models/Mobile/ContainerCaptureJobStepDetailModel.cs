/*
 * Stored result of the container capture step: a location-based step that adds container and seal
 * numbers with confirmation copies, tare, a temperature recording device and three image uploads.
 */
using System;
using Contracts.Interfaces;

namespace Contracts.Models.Mobile
{
    [Serializable]
    public class ContainerCaptureJobStepDetailModel : LocationBasedJobStepDetail, IJobStepDetailHasTare, IJobStepDetailHasContainerNumber, IJobStepDetailHasSealNumber, IJobStepDetailHasTemperatureRecordingDevice
    {
        public string ContainerNumber { get; set; }
        public string ConfirmContainerNumber { get; set; }
        public string ConfirmSealNumber { get; set; }
        public string SealNumber { get; set; }
        public decimal Tare { get; set; }

        public string TemperatureRecordingDevice { get; set; }

        /// <summary>
        /// Virtual, so derived types may override these three upload properties.
        /// </summary>
        public virtual UploadModel ContainerNumberImage { get; set; }
        public virtual UploadModel SealNumberImage { get; set; }
        public virtual UploadModel TemperatureRecordingDeviceImage { get; set; }
       
    }
}
