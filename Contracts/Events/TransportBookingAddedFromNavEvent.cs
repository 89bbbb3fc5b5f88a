/*
 * Event keyed by the string id passed in, with a JobId that stays null until it is set.
 */
using Common.Data;

namespace Contracts.Events
{
    public class TransportBookingAddedFromNavEvent : IdentityModel<string>
    {
        public string JobId { get; set; }

        public TransportBookingAddedFromNavEvent(string id)
        {
            Id = id;
        }
    }
}
