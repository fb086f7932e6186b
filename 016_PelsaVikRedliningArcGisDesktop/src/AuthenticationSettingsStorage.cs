/*
 * Stores authentication settings (organization name, last connection, refresh token and user) in
 * an Akavache secure blob cache, each under its own fixed string key. Every getter awaits the
 * cache observable and falls back to a default value when the key has never been written. The
 * tenancy service URI is the exception: its getter reads the application configuration, while its
 * setter writes to the cache.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using Caliburn.Micro;
using PelsaVik.Desktop.Auth;
using System.Configuration;
using User = PelsaVik.Desktop.Auth.User;

namespace PelsaVik.Redlining.ArcGisDesktop
{
    internal class AuthenticationSettingsStorage : IAuthenticationSettingsStorage
    {
        private const string OrganizationName = "OrganizationName";
        private const string LastConnection = "LastConnection";
        private const string User = "User";
        private const string RefreshToken = "RefreshToken";
        private const string TenancyServiceUri = "TenancyServiceUri";

        /// <summary>
        /// The secure cache supplied by the caller; every get and set pair reads and writes through
        /// it, using the key constants above.
        /// </summary>
        private readonly ISecureBlobCache _blobCache;

        public AuthenticationSettingsStorage(ISecureBlobCache blobCache)
        {
            _blobCache = blobCache;
        }

        public async Task<string> GetOrganizationNameAsync()
        {
            // GetOrCreateObject returns the stored value, or stores and returns the empty string
            // when the key is absent; awaiting the observable completes with its last value.
            return await _blobCache.GetOrCreateObject(OrganizationName, () => string.Empty).GetAwaiter();
        }

        public async Task SetOrganizationNameAsync(string organizationName)
        {
            await _blobCache.InsertObject(OrganizationName, organizationName).GetAwaiter();
        }

        public async Task<string> GetLastConnectionAsync()
        {
            return await _blobCache.GetOrCreateObject(LastConnection, () => string.Empty).GetAwaiter();
        }

        public async Task SetLastConnectionAsync(string lastConnection)
        {
            await _blobCache.InsertObject(LastConnection, lastConnection).GetAwaiter();
        }

        public async Task<string> GetRefreshTokenAsync()
        {
            return await _blobCache.GetOrCreateObject(RefreshToken, () => "").GetAwaiter();
        }

        public async Task SetRefreshTokenAsync(string refreshToken)
        {
            await _blobCache.InsertObject(RefreshToken, refreshToken).GetAwaiter();
        }

        public async Task<User> GetUserAsync()
        {
            // With no stored user the factory yields null, so callers get null rather than an
            // empty User.
            return await _blobCache.GetOrCreateObject(User, () => null as User).GetAwaiter();
        }

        public async Task SetUserAsync(User user)
        {
            await _blobCache.InsertObject(User, user).GetAwaiter();
        }

        public Task<string> GetTenancyServiceUri()
        {
            // Reads the TenancyServiceUrl app setting rather than the blob cache and falls back to
            // a fixed default address when the setting is missing.
            return Task.FromResult(ConfigurationManager.AppSettings["TenancyServiceUrl"] ?? "https://tenancy.service.example");
        }

        public async Task SetTenancyServiceUri(string tenancyUri)
        {
            await _blobCache.InsertObject(TenancyServiceUri, tenancyUri);
        }
    }
}
