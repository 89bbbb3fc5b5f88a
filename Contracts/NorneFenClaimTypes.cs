/*
 * Collects claim type identifiers as string constants. There is one at the top level, plus two
 * nested classes, each holding an app claim and one app-specific claim such as a customer code or
 * a driver number.
 */
namespace Contracts
{
    public class NorneFenClaimTypes
    {
        public const string NavisionIdentityfier = "http://claims.nornefen.com/navisionidentifier";
        public class GoReefers
        {
            public const string CustomerCode = "http://claims.nornefen.com/goreefers/customercode";

            public const string App = "http://claims.nornefen.com/goreefers";
        }

        public class AlbeRa
        {
            public const string App = "http://claims.nornefen.com/albera";

            public const string DriverNumber = "http://claims.nornefen.com/albera/drivernumber";
        }
    }
}
