/*
 * Grants access when a user holds at least one of the configured roles. The comparison is an
 * exact, case-sensitive string match through Intersect. An empty role list therefore rejects every
 * user.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVik.Client.Auth.Contracts;

namespace PelsaVik.Client.Auth
{
    public class GroupPrivilegeEvaluator : IMinimumRequirementsEvaluator
    {
        private readonly IEnumerable<string> _minimumAllowedRoles;

        public GroupPrivilegeEvaluator(IEnumerable<string> minimumAllowedRoles)
        {
            _minimumAllowedRoles = minimumAllowedRoles;
        }

        public GroupPrivilegeEvaluator(params string[] minimumAllowedRoles)
        {
            _minimumAllowedRoles = minimumAllowedRoles;
        }

        public bool MeetsRequirements(User user, out string failureMessage)
        {
            // On success the failure message is left as an empty string, never null.
            failureMessage = "";
            if (user.Roles.Intersect(_minimumAllowedRoles).Any()) return true;
            failureMessage = "Insufficient privileges to use this application";
            return false;
        }

        
    }
}
