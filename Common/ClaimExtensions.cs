using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Common
{
    /// <summary>
    /// Provides extension methods for use in parsing <see cref="Claim"/> values.
    /// </summary>
    public static class ClaimExtensions
    {
        /// <summary>
        /// Gets the value for the <see cref="Claim"/> with the specified type.
        /// </summary>
        public static T GetValue<T>(this IEnumerable<Claim> claims, string type, T defaultValue)
        {
            // Only the first claim of the given type is used, and any later duplicates are
            // ignored.
            var claim = claims.FirstOrDefault(c => c.Type == type);
            // A missing claim returns the default value, but a claim whose value cannot be
            // converted throws.
            if (claim == null) return defaultValue;
            object val = claim.Value;

            // Guid needs its own parse step because Convert.ChangeType cannot produce a Guid from
            // a string.
            if (typeof(T) == typeof(Guid))
            {
                val = new Guid(claim.Value);
            }

            // Every other type is converted through IConvertible using the claim's string value.
            return (T)Convert.ChangeType(val, typeof(T));
        }
    }
}
