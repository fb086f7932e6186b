/*
 * Tests ArcGisClient's server and portal calls (server info, health check, portal root,
 * generateToken, community self) and how it attaches tokens. Portal credentials are expected to
 * fetch a token only after a request is refused, then reuse it. An authenticator's expired cached
 * token is expected to lead to one fresh token and one retry per call. HandingAuthenticator lets a
 * test choose the cached and fresh tokens and count how often the client asks for authentication.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver;
using MELSALIO.ArcGIS.Driver.Authentication;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.ResourceObjects.Portal;
using MELSALIO.ArcGIS.Driver.Server;
using PelsaVik.Tests;
using Xunit;

namespace MELSALIO.ArcGIS.Tests
{
    public class ServerAndPortalTests : StubServerTests
    {
        public ServerAndPortalTests(StubServer stub) : base(stub)
        {
        }

        private Uri MapService => Stub.Url("arcgis/rest/services/Network/MapServer");

        private Uri Portal => Stub.Url("arcgis");

        /// <summary>
        /// Fills a generate-token request with the portal user of the seed; its signature lets it
        /// be passed directly as the request callback.
        /// </summary>
        private static void SignIn(GenerateTokenRequest req)
        {
            req.Username("gisadmin");
            req.Password("GisPassw0rd!");
        }

        /// <summary>Hands out a given cached token and, when asked to authenticate, a fresh one.</summary>
        private sealed class HandingAuthenticator : IArcGisAuthenticator
        {
            /// <summary>
            /// Cached is returned for every URL and never replaced by a fresh token, so each call
            /// starts from it again.
            /// </summary>
            public string Cached;
            public Func<Task<string>> Fresh;
            public int Authentications;

            public Task<string> GetCachedToken(Uri url) => Task.FromResult(Cached);

            public Task<string> AuthenticateAsync(Uri uri)
            {
                Authentications++;
                return Fresh();
            }
        }

        [Fact]
        public async Task Server_information_and_health_are_read_from_any_service_address()
        {
            var arcgis = new ArcGisClient();

            // A service URL is passed, not the server root, so the client is expected to find the
            // server's info from any address under it.
            var info = await arcgis.Server.GetServerInfoAsync(MapService);
            var health = await arcgis.Server.HealthCheckAsync(MapService);

            Assert.Equal(Stub.BaseUrl + "/arcgis/sharing/rest/generateToken", info.AuthInfo.TokenServicesUrl);
            Assert.True(health.Success);
        }

        [Fact]
        public async Task Portal_root_generateToken_and_community_self()
        {
            var arcgis = new ArcGisClient();

            var root = await arcgis.Portal.GetRootInfoAsync(Portal);
            // A referer-bound token valid for five minutes; 514 allows a minute either side for
            // clock drift and rounding of Expires.
            var token = await arcgis.Portal.GenerateTokenAsync(Portal, req =>
            {
                SignIn(req);
                req.Client(ClientIdType.Referer);
                req.Referer(new Uri("http://127.0.0.1/redlining"));
                req.Expiration(TimeSpan.FromMinutes(5));
            });
            var self = await arcgis.Portal.Community.GetSelfAsync(Portal, req => req.Token(token.Token));

            Assert.Equal("8.4", root.CurrentVersion);
            Assert.InRange(token.Expires, DateTimeOffset.UtcNow.AddMinutes(4), DateTimeOffset.UtcNow.AddMinutes(6));
            Assert.Equal("gisadmin", self.UserName);
            Assert.Equal(PortalUserRole.Administrator.Name, self.Role.Name);
            Assert.Equal(new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero), self.LastLogin);
        }

        [Fact]
        public async Task Portal_credentials_get_a_token_when_asked_for_one_and_attach_it_afterwards()
        {
            var recorder = new RecordingHandler();
            var arcgis = new ArcGisClient(new HttpClient(recorder)).UsePortalCredentials(new NetworkCredential("gisadmin", "GisPassw0rd!"));

            await arcgis.MapService.GetServiceInfoAsync(MapService);
            await arcgis.MapService.GetLayerAsync(MapService, 0);

            // Each request is shown as its path and query plus any body, because the sign-in sends
            // its username in a form body rather than in the URL.
            var requests = recorder.Requests.Select(r => $"{r.RequestUri.PathAndQuery} {r.Content?.ReadAsStringAsync().Result}").ToArray();
            // Five requests are expected: the service info without a token, the server info to
            // find the token service, the sign-in, the service info again with the token, then the
            // layer with the token attached at once.
            Assert.Equal(5, requests.Length);
            Assert.DoesNotContain("token=", requests[0]);
            Assert.StartsWith("/arcgis/rest/info", requests[1]);
            Assert.Contains("username=gisadmin", requests[2]);
            Assert.Contains("token=", requests[3]);
            Assert.StartsWith("/arcgis/rest/services/Network/MapServer/0?", requests[4]);
            Assert.Contains("token=", requests[4]);
        }

        [Fact]
        public async Task An_expired_token_gets_one_fresh_token_and_one_retry()
        {
            var arcgis = new ArcGisClient();
            // Expiration(0) gives a token that is already expired, so any request made with it is
            // refused.
            var expired = await arcgis.Portal.GenerateTokenAsync(Portal, req => { SignIn(req); req.Expiration(0); });
            var authenticator = new HandingAuthenticator
            {
                Cached = expired.Token,
                Fresh = async () => (await arcgis.Portal.GenerateTokenAsync(Portal, SignIn)).Token
            };
            arcgis.UseAuthenticator(authenticator);

            // The expired cached token is refused, one fresh token is fetched, and the single
            // retry with it succeeds.
            var info = await arcgis.MapService.GetServiceInfoAsync(MapService);
            // Cached is still the expired token, so the second call authenticates again, and the
            // retry with the bad token fails with 498 without a third try, for two authentications
            // in all.
            authenticator.Fresh = () => Task.FromResult("not-a-token");
            var refused = await Assert.ThrowsAsync<ArcGisException>(() => arcgis.MapService.GetServiceInfoAsync(MapService));

            Assert.Equal("Network", info.MapName);
            Assert.Equal(498, refused.Code);
            Assert.Equal(2, authenticator.Authentications);
        }
    }
}
