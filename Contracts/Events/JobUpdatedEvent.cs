/*
 * Event carrying a booking's App-prefixed values (driver response, location, cargo weight, tare
 * flag, VGM, container, temptale and seal numbers), with the latest comment, tracking status and
 * external booking id.
 */
using System;
using Common.Data;

namespace Contracts.Events
{
    public class JobUpdatedEvent : IdentityModel<string>
    {
        public string TransportBookingExternalId { get; set; }
        public string AppDriverResponse { get; set; }
        public string LastComment { get; set; }
        public string LastCommentDateTime { get; set; }
        public string AppLocation { get; set; }
        public decimal? AppCargoWeight { get; set; }
        public bool? AppIncludesTare { get; set; }
        public decimal? AppVGM { get; set; }
        public string AppContainerNo { get; set; }
        public string AppTemptaleNo { get; set; }
        public string AppSealNo { get; set; }
        public string TrackingStatus { get; set; }
        /// <summary>
        /// Not nullable, unlike the decimal and bool fields, so an unset value reads as the default
        /// DateTimeOffset.
        /// </summary>
        public DateTimeOffset LastUpdated { get; set; }

    }
}
