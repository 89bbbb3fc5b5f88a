/*
 * Query carrying a transport booking id, set either through the constructor or through the
 * property afterwards.
 */
using Contracts.Models.Mobile;

namespace Contracts.Queries
{
    public class JobScaffoldQuery
    {
        public JobScaffoldQuery(string transportBookingId)
        {
            this.TransportBookingId = transportBookingId;
        }

        public JobScaffoldQuery() { }

        public string TransportBookingId { get; set; }

    }
}
