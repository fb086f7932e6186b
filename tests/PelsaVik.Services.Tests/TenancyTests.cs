/*
 * Tests the tenancy SDK client against the stub. An anonymous client reads a tenant's public
 * record and resolves its services and audiences by name. An authenticated admin client takes a
 * tenant through create, list, update, service update and delete, with etags guarding updates. A
 * role mapper is shown to fail, rather than hang, when tenant lookup fails.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Parameters;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Services.Tests
{
    public class TenancyTests : StubServerTests
    {
        public TenancyTests(StubServer stub) : base(stub)
        {
        }

        /// <summary>
        /// The optional handler lets a test record the client's outgoing requests.
        /// </summary>
        private TenancyServiceClient Client(HttpClientHandler handler = null) =>
            new TenancyServiceClient(handler, new Config { BaseUrl = Stub.BaseUrl + "/tenancy/" });

        [Fact]
        public async Task Public_record_is_read_anonymously_and_services_are_found_by_name()
        {
            var recorder = new RecordingHandler();
            var client = Client(recorder);
            client.UseAnonymous();

            var tenant = await client.Tenants.GetPublicAsync("acme");

            // UseAnonymous means the single request goes out with no Authorization header.
            Assert.Null(recorder.Requests.Single().Headers.Authorization);
            Assert.Equal(new Uri(Stub.BaseUrl + "/kv/"), tenant.RequiredServiceResource("kvstorage").Url);
            Assert.Equal("https://access.api.example/api/v1/", tenant.GetAudience("Access"));
            // A service name the tenant lacks throws, and the message names the tenant's alias.
            var missing = Assert.Throws<ServiceDiscoveryException>(() => tenant.RequiredServiceResource("Billing"));
            Assert.Contains("Acme Utilities", missing.Message);
        }

        [Fact]
        public async Task Tenants_are_listed_created_updated_and_deleted_through_their_links()
        {
            var admin = Client();
            admin.UseAuthenticator(Stub.ServiceClient("https://tenancy.api.example/api/v1/"));

            var created = await admin.Tenants.CreateAsync(new CreateTenantInfoParameters { TenantId = "lifecycle", TenantAlias = "Lifecycle", Auth0Domain = Stub.BaseUrl + "/auth/" });
            Assert.Contains((await admin.Tenants.GetAllAsync()).Values, t => t.TenantId == "lifecycle");

            var update = created.ForUpdate();
            update.TenantAlias = "Renamed";
            var updated = await admin.Tenants.UpdateAsync(created, update);
            Assert.Equal("Renamed", (await admin.Tenants.GetAsync("lifecycle")).TenantAlias);
            Assert.NotEqual(created.Etag, updated.Etag);

            // The created tenant's etag predates the update, so reusing it is refused with 412
            // Precondition Failed.
            var stale = await Assert.ThrowsAsync<DetailedHttpRequestException>(() => admin.Tenants.UpdateAsync(created, update));
            Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);

            // Passing the updated tenant supplies the current etag; the services are sent back
            // unchanged and the renamed alias survives.
            var esri = await admin.Tenants.UpdateESRIServiceInfoAsync(updated, new UpdateServiceInfoParameters { Services = updated.Services }, null);
            Assert.Equal("Renamed", esri.TenantAlias);

            Assert.True(await admin.Tenants.DeleteAsync(esri));
            // A second delete of the same tenant still reports true.
            Assert.True(await admin.Tenants.DeleteAsync(esri));
            Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<DetailedHttpRequestException>(() => admin.Tenants.GetAsync("lifecycle"))).StatusCode);
        }

        [Fact]
        public async Task The_role_cache_fails_to_start_when_service_discovery_fails()
        {
            // The constructor runs on a pool thread so that a constructor which never returns
            // shows up as the ten-second timeout instead of hanging the test.
            var start = Task.Run(() => new CacheAsideRoleMapper(new JWTAuthenticator("jwt"), new Unreachable()));

            // WhenAny yields start only if it finished before the delay.
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(TimeSpan.FromSeconds(10))));
            // Finishing is not enough: the start must have faulted with the provider's
            // HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => start);
        }

        private sealed class Unreachable : ITenantInfoProvider
        {
            /// <summary>
            /// Every lookup throws, standing for a tenancy service that cannot be reached.
            /// </summary>
            public ITenantInfo GetTenantInfo(string tenantId) => throw new HttpRequestException("The tenancy service is unreachable.");
        }
    }
}
