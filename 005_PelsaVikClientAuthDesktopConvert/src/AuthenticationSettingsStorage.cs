/*
 * Reads and writes each sign-in setting as an object under its own constant key in one of two
 * Akavache caches supplied by the caller. The user and refresh token go to the secure cache; the
 * organization name, last connection, tenancy address and tenant info go to the ordinary one.
 * Getters use GetOrCreateObject, so a key that is missing, or fails to read, yields the factory's
 * default, which Akavache also stores. Setters overwrite with InsertObject. Each cache operation
 * is an observable, and awaiting it (enabled by System.Reactive.Linq) gives its final value.
 */
using System.Configuration;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Client.Auth.Desktop
{
    /// <summary>
    /// Keeps the sign-in settings in the blob caches: the user (with its tokens) and the refresh
    /// token in the secure cache, the rest in the user account cache. Setting null stores null.
    /// </summary>
    public class AuthenticationSettingsStorage : IAuthenticationSettingsStorage
    {
        /// <summary>
        /// Cache keys; each key is used by exactly one getter and setter pair, so renaming one
        /// leaves values already stored under the old key unread.
        /// </summary>
        private const string OrganizationName = "OrganizationName";
        private const string LastConnection = "LastConnection";
        private const string User = "User";
        private const string RefreshToken = "RefreshToken";
        private const string TenancyServiceUri = "TenancyServiceUri";
        private const string TenantInfo = "TenantInfo";

        private readonly ISecureBlobCache _secureCache;
        private readonly IBlobCache _blobCache;

        public AuthenticationSettingsStorage(ISecureBlobCache secureCache, IBlobCache blobCache)
        {
            _secureCache = secureCache;
            _blobCache = blobCache;
        }

        public async Task<string> GetOrganizationNameAsync()
        {
            return await _blobCache.GetOrCreateObject(OrganizationName, () => string.Empty);
        }

        public async Task SetOrganizationNameAsync(string organizationName)
        {
            await _blobCache.InsertObject(OrganizationName, organizationName);
        }

        public async Task<string> GetLastConnectionAsync()
        {
            return await _blobCache.GetOrCreateObject(LastConnection, () => string.Empty);
        }

        public async Task SetLastConnectionAsync(string lastConnection)
        {
            await _blobCache.InsertObject(LastConnection, lastConnection);
        }

        public async Task<string> GetRefreshTokenAsync()
        {
            // Same default as the other string getters, since "" equals string.Empty, so an absent
            // refresh token reads as empty, not null.
            return await _secureCache.GetOrCreateObject(RefreshToken, () => "");
        }

        public async Task SetRefreshTokenAsync(string refreshToken)
        {
            await _secureCache.InsertObject(RefreshToken, refreshToken);
        }

        public async Task<User> GetUserAsync()
        {
            // Unlike the string settings, an absent user reads as null, so callers must check for
            // null.
            return await _secureCache.GetOrCreateObject(User, () => null as User);
        }

        public async Task SetUserAsync(User user)
        {
            await _secureCache.InsertObject(User, user);
        }

        public async Task<string> GetTenancyServiceUri()
        {
            // A saved address wins; otherwise the app setting "TenancyServiceUrl", with a fixed
            // default when it is absent.
            var saved = await _blobCache.GetOrCreateObject(TenancyServiceUri, () => null as string);
            // A null stored through SetTenancyServiceUri(null) also counts as no saved address, so
            // the fallbacks apply again.
            return saved ?? ConfigurationManager.AppSettings["TenancyServiceUrl"] ?? "https://tenancy.service.example";
        }

        public async Task SetTenancyServiceUri(string tenancyUri)
        {
            await _blobCache.InsertObject(TenancyServiceUri, tenancyUri);
        }

        public async Task<TenantInfoResource> GetTenantInfoAsync()
        {
            return await _blobCache.GetOrCreateObject(TenantInfo, () => null as TenantInfoResource);
        }

        public async Task SetTenantInfo(TenantInfoResource tenantInfo)
        {
            await _blobCache.InsertObject(TenantInfo, tenantInfo);
        }
    }
}
