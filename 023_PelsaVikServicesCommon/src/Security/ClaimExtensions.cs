/*
 * Helpers that read values out of claim collections.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace PelsaVik.Services.Common.Security
{
    public static class ClaimExtensions
    {
        /// <summary>
        /// The values of the role claims.
        /// </summary>
        public static IEnumerable<string> GetRoleNames(this IEnumerable<Claim> claims)
        {
            // Filters lazily; claims without roles give an empty sequence, and duplicate roles
            // stay.
            return claims.Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value);
        }
    }
}
