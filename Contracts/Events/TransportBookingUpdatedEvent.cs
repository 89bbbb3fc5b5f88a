/*
 * Two booking events: an IEvent carrying a booking's internal and external ids, and a class
 * carrying booking and job ids, an optional notification type and a map of changes.
 */
using System.Collections.Generic;
using Common.Data;
using Common.Events;
using Contracts.Enumerations;

// ReSharper disable once CheckNamespace
namespace Contracts.Events
{
    public class TransportBookingUpdatedEvent : IEvent
    {
        public string TransportBookingId { get; set; }
        public string ExternalId { get; set; }
    }

    public class TransportBookingUpdatedFromNavEvent
    {
        public string TransportBookingId { get; set; }         
        public string JobId { get; set; }  
        public NotificationType? NotificationType { get; set; }
        /// <summary>
        /// Keyed by string, with a pair of objects as each value; it starts empty, so entries can
        /// be added without a null check.
        /// </summary>
        public IDictionary<string, System.Tuple<object, object>> Changes { get; set; } = new Dictionary<string, System.Tuple<object, object>>();

        public TransportBookingUpdatedFromNavEvent(
            string transportBookingId,
            string jobId)
        {
            TransportBookingId = transportBookingId;
            JobId = jobId;
        }
    }
}
