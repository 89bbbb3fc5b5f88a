/*
 * String constant for the one API method named here.
 */
namespace Contracts.Models.NorneFen.NavApiCommands
{
    public class ApiMethods
    {
        public const string TRANSPORTBOOKINGS = "transportBookings";   
    }
}
