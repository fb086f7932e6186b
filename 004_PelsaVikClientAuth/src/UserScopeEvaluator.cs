/*
 * Grants access when a user holds at least one of the configured scopes. The check matches exact,
 * case-sensitive strings, and an empty scope list rejects every user. Only the user's scopes are
 * checked; roles play no part here.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVik.Client.Auth.Contracts;

namespace PelsaVik.Client.Auth
{
    public class UserScopeEvaluator : IMinimumRequirementsEvaluator
    {
        private readonly IEnumerable<string> _minimumAllowedScopes;

        public UserScopeEvaluator(IEnumerable<string> minimumAllowedScopes)
        {
            _minimumAllowedScopes = minimumAllowedScopes;
        }

        public UserScopeEvaluator(params string[] minimumAllowedRoles)
        {
            _minimumAllowedScopes = minimumAllowedRoles;
        }

        public bool MeetsRequirements(User user, out string failureMessage)
        {
            // Callers get an empty string rather than null when the check passes.
            failureMessage = "";
            if (user.Scopes.Intersect(_minimumAllowedScopes).Any()) return true;
            failureMessage = "Insufficient privileges to use this application";
            return false;
        }
    }
}
