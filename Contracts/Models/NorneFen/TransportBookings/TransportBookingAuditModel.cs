/*
 * Audit entry pairing a creation time with a booking serialized to a string.
 */
using System;
using Common.Data;

namespace Contracts.Models.NorneFen.TransportBookings
{
    public class TransportBookingAuditModel : IdentityModel<string>
    {
        public DateTimeOffset Created { get; set; }
        public string SerializedTransportBooking { get; set; }
    }
}
