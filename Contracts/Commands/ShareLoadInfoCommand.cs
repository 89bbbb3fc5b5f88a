/*
 * Load-detail fields like those of SendShareLoadInfoCommand, placed on top of SmtpCommand and
 * without a Required Recipient property.
 */
using System;
using Contracts.Smtp;

namespace Contracts.Commands
{
    public class ShareLoadInfoCommand : SmtpCommand
    {
        public DateTime DateTime { get; set; }     

        public string Comment { get; set; }

        public string Driver { get; set; }

        public string BookingRef { get; set; }

        public string ContainerNumber { get; set; }

        /// <summary>
        /// Decimal, so a weight is kept without binary rounding.
        /// </summary>
        public decimal TotalWeight { get; set; }

        public string PortOfDischarge { get; set; }

        public string VesselName { get; set; }

        public string SealNumber { get; set; }

        public string CurrentStatus { get; set; }

    }
}
