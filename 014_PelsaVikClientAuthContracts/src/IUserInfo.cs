/*
 * Read-only view of a user's display name, id, roles and identity-provider details, each possibly
 * null.
 */
using System.Collections.Generic;

namespace PelsaVik.Client.Auth.Contracts
{
  public interface IUserInfo
  {
    string? DisplayName { get; }

    string? UserId { get; }

    IEnumerable<string>? Roles { get; }

    IdentityProviderResource? IdProviderInfo { get; }
  }
}
