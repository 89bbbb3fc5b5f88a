/*
 * Reads identity facts from a claims principal, keyed on the NameIdentifier claim: GetUserId
 * returns the first such claim's value or null, and IsHuman reports whether one exists.
 */
using System.Linq;
using System.Security.Claims;

namespace Common.Security.Claims
{
    public static class ClaimsPrincipalExtensions
    {
        public static string GetUserId(this ClaimsPrincipal principal)
        {            
            if (principal == null) return null;
            return principal
                   .FindFirst(x => x.Type == ClaimTypes.NameIdentifier)?
                   .Value;
        }

        /// <summary>
        /// A null principal counts as not human, so IsNotHuman returns true for it.
        /// </summary>
        public static bool IsHuman(this ClaimsPrincipal principal)
        {
            if (principal == null) return false;
            return principal.Claims.Any(x => x.Type == ClaimTypes.NameIdentifier);
        }

        public static bool IsNotHuman(this ClaimsPrincipal principal)
        {
            return !IsHuman(principal);
        }

        public static System.Collections.Generic.IEnumerable<string> GetClaimValuesByType(this System.Security.Claims.ClaimsPrincipal principal, string type)
        {            
            // Every identity is searched, as in GetUserId; with no matching claim the result is
            // empty rather than null.
            return principal.Claims.Where(x => x.Type == type).Select(x => x.Value);
        }
    }
}
