/*
 * String constant for the one API category named here.
 */
namespace Contracts.Models.NorneFen.NavApiCommands
{
    public class ApiCategories
    {
        public const string TRANSAPP = "TRANSAPP";
    }
}
