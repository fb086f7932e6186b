using System.Threading.Tasks;

namespace PelsaVik.Desktop.Auth
{
    /// <summary>
    /// Stores the remembered organization, connection, user and refresh token between runs.
    /// LoginViewModel passes null to clear a value.
    /// </summary>
    public interface IAuthenticationSettingsStorage
    {
        Task<string> GetOrganizationNameAsync();

        Task SetOrganizationNameAsync(string organizationName);

        Task<string> GetLastConnectionAsync();

        Task SetLastConnectionAsync(string lastConnection);

        Task<string> GetRefreshTokenAsync();

        Task SetRefreshTokenAsync(string refreshToken);

        Task<User> GetUserAsync();

        Task SetUserAsync(User user);

        /// <summary>
        /// Gets the tenancy service URI
        /// </summary>
        /// <returns>The base URI of the tenancy service</returns>
        Task<string> GetTenancyServiceUri();

        /// <summary>
        /// Sets the tenancy URI
        /// </summary>
        /// <param name="tenancyUri">MUST be the base URI for the tenancy service.  EX http://localhost:4355</param>
        Task SetTenancyServiceUri(string tenancyUri);
    }
}
