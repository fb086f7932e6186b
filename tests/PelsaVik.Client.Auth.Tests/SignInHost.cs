/*
 * Supplies the sign-in tests with a factory and client that skip the interactive browser step.
 * CreateClient records the domain and client id and returns the same object, and LoginAsync then
 * asks the token endpoint under that domain for tokens using the password grant for UserName. A
 * successful token response is turned into a LoginResult by reflection, while an error response or
 * the Cancel flag produces an error LoginResult instead. MemorySettingsStorage keeps every sign-in
 * setting in plain properties, so a test can seed or inspect them directly.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Client.Auth.Tests
{
    /// <summary>
    /// Answers the browser step of sign-in (the sign-in host) with the stub's password grant for a seeded user.
    /// </summary>
    public class PasswordSignInHost : IAuth0ClientFactory, IAuth0Client
    {
        /// <summary>
        /// One shared HttpClient serves every instance and every LoginAsync call.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        private string _domain;
        private string _clientId;

        public bool Cancel { get; set; }

        /// <summary>The seeded user who signs in (all share one password).</summary>
        public string UserName { get; set; } = "ada@acme.example";

        /// <summary>
        /// Must be called before LoginAsync, because LoginAsync builds the token address and client
        /// id from the fields set here; a later call overwrites them for this same instance.
        /// </summary>
        public IAuth0Client CreateClient(string domain, string clientId)
        {
            _domain = domain;
            _clientId = clientId;
            return this;
        }

        public async Task<LoginResult> LoginAsync(string connection, string scope, string audience)
        {
            // Cancel takes precedence: no request is sent, and the result carries the UserCancel
            // browser result name as its error.
            if (Cancel)
            {
                return new LoginResult(BrowserResultType.UserCancel.ToString());
            }
            var response = await Http.RequestPasswordTokenAsync(new PasswordTokenRequest
            {
                Address = _domain + "/oauth/token", ClientId = _clientId, UserName = UserName, Password = "Passw0rd!",
                Scope = scope, Parameters = { { "audience", audience } }
            });
            // Protocol and HTTP errors come back as a result holding the error and its
            // description, not as an exception from here.
            if (response.IsError)
            {
                return new LoginResult(response.Error, response.ErrorDescription);
            }
            // LoginResult's setters are internal to the OIDC client, which fills them after the browser step.
            var result = new LoginResult();
            // The property is looked up by name, so a renamed property makes GetProperty return
            // null and this call throw.
            void Set(string name, object value) => typeof(LoginResult).GetProperty(name).SetValue(result, value);
            Set(nameof(LoginResult.AccessToken), response.AccessToken);
            Set(nameof(LoginResult.RefreshToken), response.RefreshToken);
            Set(nameof(LoginResult.IdentityToken), response.IdentityToken);
            // Expiry is the time of handling plus ExpiresIn seconds, so 3600 gives one hour from
            // this moment rather than from issue.
            Set(nameof(LoginResult.AccessTokenExpiration), DateTimeOffset.UtcNow.AddSeconds(response.ExpiresIn));
            Set(nameof(LoginResult.AuthenticationTime), (DateTimeOffset?)DateTimeOffset.UtcNow);
            return result;
        }
    }

    /// <summary>
    /// Sign-in settings kept in memory.
    /// </summary>
    public class MemorySettingsStorage : IAuthenticationSettingsStorage
    {
        /// <summary>
        /// Each property backs one getter and setter pair below; the setters complete at once, so a
        /// stored value is visible to the next read.
        /// </summary>
        public string OrganizationName { get; set; }
        public string LastConnection { get; set; }
        public string RefreshToken { get; set; }
        public User User { get; set; }
        public string TenancyServiceUri { get; set; }
        public TenantInfoResource TenantInfo { get; set; }

        public Task<string> GetOrganizationNameAsync() => Task.FromResult(OrganizationName);
        public Task SetOrganizationNameAsync(string organizationName) => Task.FromResult(OrganizationName = organizationName);
        public Task<string> GetLastConnectionAsync() => Task.FromResult(LastConnection);
        public Task SetLastConnectionAsync(string lastConnection) => Task.FromResult(LastConnection = lastConnection);
        public Task<string> GetRefreshTokenAsync() => Task.FromResult(RefreshToken);
        public Task SetRefreshTokenAsync(string refreshToken) => Task.FromResult(RefreshToken = refreshToken);
        public Task<User> GetUserAsync() => Task.FromResult(User);
        public Task SetUserAsync(User user) => Task.FromResult(User = user);
        public Task<string> GetTenancyServiceUri() => Task.FromResult(TenancyServiceUri);
        public Task SetTenancyServiceUri(string tenancyUri) => Task.FromResult(TenancyServiceUri = tenancyUri);
        public Task<TenantInfoResource> GetTenantInfoAsync() => Task.FromResult(TenantInfo);
        public Task SetTenantInfo(TenantInfoResource tenantInfo) => Task.FromResult(TenantInfo = tenantInfo);
    }
}
