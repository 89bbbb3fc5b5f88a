/*
 * Event naming a deleted transport booking and its job by id; both are set through the constructor
 * and stay writable afterwards.
 */
using Contracts.Enumerations;

namespace Contracts.Events
{
    public class TransportBookingDeletedFromNavEvent
    {
        public string TransportBookingId { get; set; }   
        public string JobId { get; set; }
        
        public TransportBookingDeletedFromNavEvent(
            string transportBookingId,
            string jobId)
        {
            TransportBookingId = transportBookingId;
            JobId = jobId;
        }
    }
}
