/*
 * Runs AuthManager against the stub server's tenancy, identity and access endpoints, set up the
 * way the Solution Center's Bootstrapper sets it up. Each test keeps its state in a
 * MemorySettingsStorage, so the stored user, tokens and last connection can be checked after each
 * call. SignedIn takes the usual path: Initialize with an organization, then LoginAsync with the
 * first connection from GetConnectionsAsync. Later tests start from that signed-in state to try
 * refresh, revocation, offline restore, logout and privilege checks. Tokens are keyed by service
 * audience, and Audience reads the "aud" claim to show each token matches its key.
 */
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Client.Auth.Tests
{
    public class AuthManagerTests : StubServerTests
    {
        /// <summary>
        /// The audiences of the access and redlining services; the token cache uses them as keys.
        /// </summary>
        private const string Access = "https://access.api.example/api/v1/";
        private const string Redlining = "https://redlining.api.example/api/v1/";

        public AuthManagerTests(StubServer stub) : base(stub)
        {
        }

        /// <summary>
        /// Internal so other test classes can build the same storage: organization acme and the
        /// stub's tenancy endpoint.
        /// </summary>
        internal static MemorySettingsStorage Storage(StubServer stub) =>
            new MemorySettingsStorage { OrganizationName = "acme", TenancyServiceUri = stub.BaseUrl + "/tenancy/" };

        private MemorySettingsStorage Storage() => Storage(Stub);

        /// <summary>
        /// The sign-in as the Solution Center's Bootstrapper configures it (its app, services and required scope);
        /// only the sign-in page is the test's.
        /// </summary>
        private static AuthManager Manager(MemorySettingsStorage storage, PasswordSignInHost host = null, params string[] services) =>
            new AuthManager("Solution Center (OIDC)", services.Length > 0 ? services : new[] { "Access" }, storage,
                new UserScopeEvaluator(new[] { "Application:SolutionCenter" }), host ?? new PasswordSignInHost());

        /// <summary>
        /// The manager is returned signed in. Any failure in Initialize or LoginAsync, such as
        /// refused privileges or a cancelled browser, reaches the caller as an exception.
        /// </summary>
        internal static async Task<AuthManager> SignedIn(MemorySettingsStorage storage, string organization = "acme", PasswordSignInHost host = null, params string[] services)
        {
            var manager = Manager(storage, host, services);
            await manager.Initialize(organization);
            await manager.LoginAsync((await manager.GetConnectionsAsync()).First());
            return manager;
        }

        /// <summary>
        /// Takes the JWT's second, dot-separated segment, which is its base64url payload, and reads
        /// its "aud" claim.
        /// </summary>
        private static string Audience(string jwt) =>
            (string)JObject.Parse(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(jwt.Split('.')[1])))["aud"];

        [Fact]
        public async Task Organization_discovery_turns_the_tenants_connections_into_providers()
        {
            var manager = Manager(Storage());
            await manager.Initialize("acme");

            // The connections are read after Initialize has looked up the organization's tenant.
            var providers = (await manager.GetConnectionsAsync()).ToList();

            Assert.Equal("solution-center-app", manager.App.ClientId);
            // The disabled, the username-password and the portal connection the tenant has no service for are left out.
            Assert.Equal(new[] { "Corporate Account (WAAD)", "Corporate Account (ADFS)", "Microsoft Account", "ArcGIS Online" }, providers.Select(p => p.DisplayName));
            Assert.Equal("acme-waad", providers[0].ConnectionName);
        }

        [Fact]
        public async Task Sign_in_gets_a_token_per_service_audience_with_profile_scopes_and_identity_and_saves_the_user()
        {
            var storage = Storage();
            // Two services, so sign-in must get one token per audience.
            var manager = Manager(storage, null, "Access", "Redlining");
            User loggedIn = null;
            manager.LoggedIn += (sender, e) => loggedIn = e.UserInfoProvider.User;
            await manager.Initialize("acme");

            await manager.LoginAsync((await manager.GetConnectionsAsync()).First());

            var user = manager.User;
            Assert.Same(user, loggedIn);
            // The manager's user, the one passed to LoggedIn and the stored one are the same
            // object.
            Assert.Same(user, storage.User);
            Assert.Equal("acme-waad", storage.LastConnection);
            Assert.Equal(new[] { Access, Redlining }, user.TokenCache.Keys.OrderBy(k => k));
            // Each token in the cache carries the audience it is keyed under.
            Assert.All(user.TokenCache, t => Assert.Equal(t.Key, Audience(t.Value.AccessToken)));
            Assert.Equal("Ada Field", user.DisplayName);
            Assert.Contains("Access:GetAllUsers", user.Scopes);
            Assert.Equal("acme-waad", user.IdProviderInfo.Connection);
        }

        [Fact]
        public async Task Sign_in_is_refused_for_another_tenant_a_viewer_and_a_cancelled_browser()
        {
            // A failing sign-in must leave the storage without a user.
            var storage = Storage();

            // Ada's tokens carry her own tenant, acme.
            var otherTenant = await Assert.ThrowsAsync<AuthException>(() => SignedIn(storage, "pelsavik"));
            Assert.Contains("Insufficient privileges", otherTenant.Message);
            // Bo's Viewer role does not grant Application:SolutionCenter.
            var viewer = await Assert.ThrowsAsync<AuthException>(() => SignedIn(storage, host: new PasswordSignInHost { UserName = "bo@acme.example" }));
            Assert.Contains("Insufficient privileges", viewer.Message);
            // Cancelling the sign-in page gives LoginCancelledException rather than an
            // AuthException.
            await Assert.ThrowsAsync<LoginCancelledException>(() => SignedIn(storage, host: new PasswordSignInHost { Cancel = true }));
            Assert.Null(storage.User);
        }

        [Fact]
        public async Task A_new_session_signs_in_silently_from_the_stored_refresh_tokens()
        {
            var storage = Storage();
            var first = await SignedIn(storage);

            // A second manager signs in from the refresh tokens that the first sign-in stored.
            var restored = await Manager(storage).LoginFromRefreshTokenAsync(storage.User.TokenCache);

            Assert.Equal("auth0|user1", restored.UserId);
            Assert.Contains("Access:GetAllUsers", restored.Scopes);
            // The access token is new, yet it is still for the Access audience.
            Assert.NotEqual(first.User.TokenCache[Access].AccessToken, restored.TokenCache[Access].AccessToken);
            Assert.Equal(Access, Audience(restored.TokenCache[Access].AccessToken));
        }

        [Fact]
        public async Task A_revoked_refresh_token_throws_and_signs_the_user_out()
        {
            var storage = Storage();
            var manager = await SignedIn(storage);
            var loggedOut = false;
            manager.LoggedOut += (sender, e) => loggedOut = true;
            using var http = new HttpClient();
            // Revokes each stored refresh token at the stub's revoke endpoint, so no silent
            // sign-in can succeed.
            foreach (var token in manager.User.TokenCache.Values)
            {
                (await http.PostAsync(Stub.Url("auth/oauth/revoke"), new FormUrlEncodedContent(new Dictionary<string, string> { ["token"] = token.RefreshToken }))).EnsureSuccessStatusCode();
            }

            // The failure is raised as TokenRevokedException, and the user is also signed out, as
            // the asserts below show.
            await Assert.ThrowsAsync<TokenRevokedException>(() => manager.LoginFromRefreshTokenAsync(manager.User.TokenCache));

            Assert.True(loggedOut);
            Assert.Null(manager.User);
            Assert.Null(storage.User);
        }

        [Fact]
        public async Task RequestTokenRefreshAsync_renews_a_token_about_to_expire()
        {
            var manager = await SignedIn(Storage());
            var old = manager.User.TokenCache[Access];
            // An expiry one minute away is close enough for RequestTokenRefreshAsync to renew the
            // token.
            old.AccessTokenExpiration = DateTime.UtcNow.AddMinutes(1);
            var refreshed = false;
            manager.TokenRefreshed += (sender, e) => refreshed = true;

            await manager.RequestTokenRefreshAsync();

            Assert.True(refreshed);
            Assert.NotEqual(old.AccessToken, manager.User.TokenCache[Access].AccessToken);
            // The renewed token expires more than 30 minutes from now.
            Assert.True(manager.User.TokenCache[Access].AccessTokenExpiration > DateTime.UtcNow.AddMinutes(30));
        }

        [Fact]
        public async Task A_refresh_keeps_the_tokens_it_did_not_renew_and_the_identity_it_reads_again()
        {
            var manager = await SignedIn(Storage(), services: new[] { "Access", "Redlining" });
            var redliningToken = manager.User.TokenCache[Redlining];
            // Only the Access token is due; the Redlining one must survive as the same object.
            manager.User.TokenCache[Access].AccessTokenExpiration = DateTime.UtcNow;
            // As after a sign-in whose identity lookup failed.
            manager.User.IdProviderInfo = null;

            await manager.RequestTokenRefreshAsync();

            Assert.Same(redliningToken, manager.User.TokenCache[Redlining]);
            // The refresh looks up the identity again and fills in what was cleared above.
            Assert.Equal("acme-waad", manager.User.IdProviderInfo?.Connection);
        }

        [Fact]
        public async Task Offline_the_stored_user_is_restored_within_a_day_of_expiry_and_signed_out_after_it()
        {
            var storage = Storage();
            await SignedIn(storage);
            // Port 0 lets the system choose a free port. Stopping the listener leaves a local
            // address that refuses connections, so tenancy and identity calls fail fast.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            storage.TenancyServiceUri = closed + "tenancy/";
            storage.TenantInfo.Auth0Domain = closed + "auth/";
            var stored = storage.User;
            var tokens = stored.TokenCache.ToList();
            var offline = Manager(storage);

            // Expired two hours ago, within the day's grace, so the stored user is returned as it
            // is and the manager reports offline.
            tokens.ForEach(t => t.Value.AccessTokenExpiration = DateTime.UtcNow.AddHours(-2));
            Assert.Same(stored, await offline.LoginFromRefreshTokenAsync(tokens));
            Assert.False(offline.IsOnline);

            // Expired 25 hours ago, past the grace, so no user is returned and the stored one is
            // cleared.
            tokens.ForEach(t => t.Value.AccessTokenExpiration = DateTime.UtcNow.AddHours(-25));
            Assert.Null(await offline.LoginFromRefreshTokenAsync(tokens));
            Assert.Null(storage.User);
        }

        [Fact]
        public async Task Logout_raises_its_events_and_clears_the_stored_user()
        {
            var storage = Storage();
            var manager = await SignedIn(storage);
            storage.RefreshToken = "stored";
            var events = new List<string>();
            // Each handler notes whether the user is still set, to show the order: LoggingOut
            // before the user is cleared, LoggedOut after.
            manager.LoggingOut += (sender, e) => events.Add("LoggingOut " + (manager.User != null));
            manager.LoggedOut += (sender, e) => events.Add("LoggedOut " + (manager.User != null));

            await manager.LogoutAsync();

            Assert.Equal(new[] { "LoggingOut True", "LoggedOut False" }, events);
            Assert.Null(storage.User);
            // Logout also clears the separately stored refresh token.
            Assert.Null(storage.RefreshToken);
        }

        [Fact]
        public async Task UserAuthenticator_gives_other_clients_the_signed_in_users_token()
        {
            var manager = await SignedIn(Storage());
            var access = manager.TenantInfo.ServiceResource("Access");
            var client = new AccessServicesClient(access.CreateDefaultConfig());

            // The client now sends the signed-in user's token for the Access service.
            client.UseUserAuthenticator(manager, access);

            // Reading the user's scopes works only if that token was accepted.
            Assert.Contains("Access:GetAllUsers", (await client.Roles.GetMyScopesAsync()).Scopes);
        }

        [Fact]
        public async Task Access_gates_pass_a_user_holding_one_listed_role_or_scope()
        {
            var user = (await SignedIn(Storage())).User;

            // One matching role is enough; the user holds Admin but not Coordinator.
            Assert.True(new GroupPrivilegeEvaluator("Coordinator", "Admin").MeetsRequirements(user, out _));
            Assert.False(new GroupPrivilegeEvaluator("Coordinator").MeetsRequirements(user, out var failure));
            Assert.Equal("Insufficient privileges to use this application", failure);
            // Ada's Admin role grants Access:DeleteUser in other tenants, not in acme.
            Assert.True(new UserScopeEvaluator("Access:DeleteUser", "Access:GetSelf").MeetsRequirements(user, out _));
            Assert.False(new UserScopeEvaluator("Access:DeleteUser").MeetsRequirements(user, out _));
        }
    }
}
