/*
 * Update command for the container capture step, extending the base step update with GPS text,
 * container and seal numbers each with a confirmation copy, tare, a recording device and three
 * image uploads.
 */
using Contracts.Commands;
using Contracts.Interfaces;
using Contracts.Models.Mobile;

namespace Contracts.Commands
{
    public class UpdateContainerCaptureJobStepDetailCommand : UpdateJobStepDetailCommand, IUpdateJobStepDetailTare, IUpdateJobStepDetailGpsCoordinates, IUpdateJobStepDetailContainerNumber, IUpdateJobStepDetailSealNumber, IUpdateJobStepDetailTemparatureRecordingDevice
    {
        public string GpsCoordinates { get; set; }
        public string ContainerNumber { get; set; }
        public string ConfirmContainerNumber { get; set; }
        public string SealNumber { get; set; }
        public string ConfirmSealNumber { get; set; }
        /// <summary>
        /// Nullable, so an update can leave tare unset, unlike the non-nullable Tare on the stored
        /// capture model.
        /// </summary>
        public decimal? Tare { get; set; }
        public string TemparatureRecordingDevice { get; set; }    
        
        public UploadModel ContainerNumberImage { get; set; }
        public UploadModel SealNumberImage { get; set; }
        public UploadModel TemparatureRecordingDeviceImage { get; set; }
    }
}
