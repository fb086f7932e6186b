using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common;

namespace PelsaVik.Client.Auth.Contracts
{
  /// <summary>
  /// The roles and tenants of the signed-in user, read from the claims of the Auth0 profile.
  /// </summary>
  public partial class User
  {
    /// <summary>
    /// Null while the profile is unset or holds no role claim.
    /// </summary>
    public IEnumerable<string>? Roles => ClaimValues(ClaimTypes.Role);

    /// <summary>
    /// Every tenant the user belongs to; empty when the profile holds no tenant list.
    /// </summary>
    public IEnumerable<string> Tenants => ClaimValues(WelriNor.TenantIds) ?? Enumerable.Empty<string>();

    private IEnumerable<string>? ClaimValues(string type) =>
      Auth0User?.AdditionalClaims != null && Auth0User.AdditionalClaims.TryGetValue(type, out var value)
        ? (value is JArray values ? values.Values<string>() : new[] { (string)value }).ToList()
        : null;
  }
}
