/*
 * Immutable event holding a booking id and a previous job id, both set only in the constructor.
 */
namespace Contracts.Events
{
    public class TransportBookingDriverChangeEvent
    {
        public string Id { get; }
        public string PreviousJobId { get; }

        public TransportBookingDriverChangeEvent(string id, string previousJobId)
        {
            Id = id;
            PreviousJobId = previousJobId;
        }
    }
}
