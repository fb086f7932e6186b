/*
 * Lists the sign-in connections an organization offers, using an AuthManager fed by one small
 * object that acts as both its settings store and its login-client factory. That object knows only
 * the tenancy service URL and keeps whatever tenant record the manager hands it. Every other read
 * gives null and every other write is dropped, so nothing carries over between runs. Initialize
 * runs first, and TenantInfo and App are read from the manager only after it.
 */
using System;
using System.Threading.Tasks;
using PelsaVik.Client.Auth;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// Sign-in: the connections an organization offers, found through its public tenant record.
        /// </summary>
        private static async Task RunSignInAsync(string server, string organization)
        {
            var settings = new SignInSettings(server + "/tenancy/");
            // The same settings object is passed twice, once as the settings store and once as the
            // client factory.
            var authManager = new AuthManager("Solution Center (OIDC)", new[] { "Access" }, settings, null, settings);
            await authManager.Initialize(organization);
            Console.WriteLine($"Sign-in for {authManager.TenantInfo.TenantAlias} (app {authManager.App.ClientId}):");
            foreach (var provider in await authManager.GetConnectionsAsync())
            {
                Console.WriteLine($"  {provider.DisplayName,-28} connection {provider.ConnectionName} ({provider.Strategy})");
            }
        }

        /// <summary>
        /// Settings that only know where the tenancy service is; the example opens no browser, so it has no login client.
        /// </summary>
        private sealed class SignInSettings : IAuthenticationSettingsStorage, IAuth0ClientFactory
        {
            private readonly string _tenancyUri;
            private TenantInfoResource _tenantInfo;

            public SignInSettings(string tenancyUri) => _tenancyUri = tenancyUri;

            /// <summary>
            /// Returns null for any domain and client id, so AuthManager gets no login client from
            /// this object.
            /// </summary>
            public IAuth0Client CreateClient(string domain, string clientId) => null;
            public Task<string> GetTenancyServiceUri() => Task.FromResult(_tenancyUri);
            public Task<TenantInfoResource> GetTenantInfoAsync() => Task.FromResult(_tenantInfo);
            /// <summary>
            /// Task.FromResult wraps the value of the assignment, so one expression both stores the
            /// record and returns a completed task.
            /// </summary>
            public Task SetTenantInfo(TenantInfoResource tenantInfo) => Task.FromResult(_tenantInfo = tenantInfo);
            public Task<string> GetOrganizationNameAsync() => Task.FromResult<string>(null);
            public Task SetOrganizationNameAsync(string organizationName) => Task.CompletedTask;
            public Task<string> GetLastConnectionAsync() => Task.FromResult<string>(null);
            public Task SetLastConnectionAsync(string lastConnection) => Task.CompletedTask;
            public Task<string> GetRefreshTokenAsync() => Task.FromResult<string>(null);
            public Task SetRefreshTokenAsync(string refreshToken) => Task.CompletedTask;
            public Task<User> GetUserAsync() => Task.FromResult<User>(null);
            public Task SetUserAsync(User user) => Task.CompletedTask;
            /// <summary>
            /// The given URI is ignored; GetTenancyServiceUri keeps returning the one passed to the
            /// constructor.
            /// </summary>
            public Task SetTenancyServiceUri(string tenancyUri) => Task.CompletedTask;
        }
    }
}
