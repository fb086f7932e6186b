/*
 * Authenticated user built around an Auth0 profile, which supplies the display name and id. Scopes
 * are matched case-insensitively, and tokens are cached per API identifier in a concurrent
 * dictionary that the GetToken extension reads.
 */
using Auth0.AuthenticationApi.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Client.Auth.Contracts
{
  public partial class User : IUserInfo
  {
    public UserInfo? Auth0User { get; set; }

    public string? DisplayName => Auth0User?.FullName;

    public string? UserId => Auth0User?.UserId;

    public ICollection<string> Scopes { get; set; } = new List<string>();

    public IdentityProviderResource? IdProviderInfo { get; set; }

    public ConcurrentDictionary<string, TokenInfo> TokenCache { get; } = new ConcurrentDictionary<string, TokenInfo>();

    /// <summary>
    /// TenantInfo is read without a null check, so it must be assigned before TenantId is used.
    /// </summary>
    public string? TenantId => TenantInfo.TenantId;

    public TenantInfoResource TenantInfo { get; set; } 

    /// <summary>
    /// The ordinal, case-insensitive comparison means a request for "Read" matches a stored "READ".
    /// </summary>
    public bool HasScope(string name) => Scopes.Any(s => s.Equals(name, System.StringComparison.OrdinalIgnoreCase));
  }
}
