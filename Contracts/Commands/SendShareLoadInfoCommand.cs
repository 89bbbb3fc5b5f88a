/*
 * Command carrying a recipient plus a snapshot of load details (booking, container, weight, port,
 * vessel, seal and status) to share.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Contracts.Smtp;

namespace Contracts.Commands
{
    public class SendShareLoadInfoCommand
    {
        /// <summary>
        /// Data-annotations validation rejects a null, empty or whitespace-only Recipient; no other
        /// property here carries a validation attribute.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        public string Recipient { get; set; }

        public DateTime DateTime { get; set; }

        public string Comment { get; set; }

        public string Driver { get; set; }

        public string BookingRef { get; set; }

        public string ContainerNumber { get; set; }

        public decimal TotalWeight { get; set; }

        public string PortOfDischarge { get; set; }

        public string VesselName { get; set; }

        public string SealNumber { get; set; }

        public string CurrentStatus { get; set; }

    }
}
