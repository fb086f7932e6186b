/*
 * Helpers on User for role membership and token lookup. HasRole compares trimmed, lower-cased
 * names. GetToken first maps a service name to its API identifier through the tenant's services,
 * then reads that identifier's token from the user's cache. It throws AuthException with the same
 * message if either step finds nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Client.Auth.Contracts
{
  public static class UserExtensions
  {
    public static bool HasRole(this User user, IEnumerable<string> roles)
    {
      if (user == null)
      {
        throw new ArgumentNullException(nameof(user));
      }

      var userRoles = user.Roles;

      if (userRoles == null)
      {
        return false;
      }

      // Keys are trimmed and lower-cased, so " Admin " becomes "admin" and matches a stored role
      // "ADMIN". Two inputs that normalize to the same key make ToDictionary throw.
      var rolesLookup = roles.ToDictionary(g => g.Trim().ToLower());

      return userRoles.Any(g => rolesLookup.ContainsKey(g.ToString().Trim().ToLower()));
    }

    [System.Obsolete("Use HasRole")]
    public static bool IsInGroup(this User user, IEnumerable<string> groups) => HasRole(user, groups);

    public static TokenInfo GetToken(this User user, string serviceName)
    {
      if (user == null)
      {
        throw new ArgumentNullException(nameof(user));
      }

      // If TenantInfo or Services is null, the result is null and the lookup ends in the
      // AuthException below.
      var service = user.TenantInfo?.Services?.FirstOrDefault(s =>
        string.Equals(s.Name, serviceName, StringComparison.OrdinalIgnoreCase));

      if (service == null)
      {
        throw new AuthException($"Could not find an authorization token for api '{serviceName}'", null, user);
      }

      if (user.TokenCache.TryGetValue(service.Auth0ApiIdentifier, out var token))
      {
        return token;
      }

      throw new AuthException($"Could not find an authorization token for api '{serviceName}'", null, user);
    }
  }
}
