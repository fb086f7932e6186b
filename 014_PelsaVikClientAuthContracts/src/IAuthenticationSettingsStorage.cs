/*
 * Contract for asynchronously storing login state: organization name, last connection, refresh
 * token, user, tenancy service address and tenant info, each with its own getter and setter.
 * Getters return nullable values, and every setter except the last-connection one accepts null.
 */
using System.Threading.Tasks;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Client.Auth.Contracts
{
  public interface IAuthenticationSettingsStorage
  {
    Task<string?> GetOrganizationNameAsync();

    Task SetOrganizationNameAsync(string? organizationName);

    Task<string?> GetLastConnectionAsync();

    Task SetLastConnectionAsync(string lastConnection);

    Task<string?> GetRefreshTokenAsync();

    Task SetRefreshTokenAsync(string? refreshToken);

    Task<User?> GetUserAsync();

    Task SetUserAsync(User? user);

    Task<string?> GetTenancyServiceUri();

    Task SetTenancyServiceUri(string? tenancyUri);

    Task<TenantInfoResource?> GetTenantInfoAsync();

    Task SetTenantInfo(TenantInfoResource? tenantInfo);
  }
}
