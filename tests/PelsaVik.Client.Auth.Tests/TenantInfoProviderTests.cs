/*
 * Tests the two client tenant-info providers against the stub server through a recording HTTP
 * handler. The multi-tenant provider is built from a signed-in operating-tenant user's
 * authenticator and the stored tenancy address. It fetches one tenant on demand and lists all
 * tenants with a bearer token. A second provider falls back to the list held in the UserAccount
 * blob cache once the handler is offline, and fails when that cache is empty too. The many-tenant
 * provider is given tenant ids and fetches each one's public record with no authorization header.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Client.Auth.Tests
{
    public class TenantInfoProviderTests : StubServerTests
    {
        public TenantInfoProviderTests(StubServer stub) : base(stub)
        {
            // Akavache needs an application name before its caches are used; ??= keeps a name
            // already set by another test.
            BlobCache.ApplicationName ??= "PelsaVik.Client.Auth.Tests";
        }

        [Fact]
        public async Task Operating_tenant_user_lists_every_tenant_and_falls_back_to_the_cached_list_offline()
        {
            // Clears any cached tenant list left by earlier runs, so the first provider has to
            // fetch over the network.
            await BlobCache.UserAccount.Invalidate(ClientMultiTenantTenantInfoProvider.CacheName);
            var directory = new DirectoryHandler();
            // Cy of the operating tenant signs in, and the tenancy client takes the user's token, as the Solution Center's
            // Bootstrapper joins them.
            var storage = AuthManagerTests.Storage(Stub);
            var manager = await AuthManagerTests.SignedIn(storage, "pelsavik", new PasswordSignInHost { UserName = "cy@pelsavik.example" });
            var authenticator = new UserAuthenticator(manager, manager.TenantInfo.RequiredServiceResource("Tenancy"));
            var tenancy = await storage.GetTenancyServiceUri();
            var provider = new ClientMultiTenantTenantInfoProvider(DeploymentEnvironment.Production, authenticator, directory, tenancy);

            Assert.Equal("acme", provider.GetTenantInfo("acme").TenantId);
            // Exactly one request has been made so far: the lookup asked for that single tenant's
            // path.
            Assert.Equal("/tenancy/api/v1/tenants/acme", directory.Paths.Single());
            Assert.Equal(new[] { "acme", "pelsavik" }, provider.ListTenantResources().Select(t => t.TenantId).OrderBy(id => id));
            // Every recorded request, lookup and listing alike, carried a Bearer authorization.
            Assert.All(directory.Requests, r => Assert.Equal("Bearer", r.Headers.Authorization?.Scheme));

            // Offline makes every send throw, so the new provider can answer only from what the
            // first one cached.
            directory.Offline = true;
            var offline = new ClientMultiTenantTenantInfoProvider(DeploymentEnvironment.Production, authenticator, directory, tenancy);
            Assert.Equal(new[] { "acme", "pelsavik" }, offline.ListTenantResources().Select(t => t.TenantId).OrderBy(id => id));
            // "PELSAVIK" still finds the cached "pelsavik" entry, so the offline lookup ignores
            // case. The cached record also keeps its service resources, such as the KV storage URL
            // under the stub's base address.
            Assert.Equal(new Uri(Stub.BaseUrl + "/kv/"), ((TenantInfoResource)offline.GetTenantInfo("PELSAVIK")).RequiredServiceResource("KvStorage").Url);

            // With the cache cleared and the network down, nothing is left to fall back on, so the
            // HTTP error reaches the caller.
            await BlobCache.UserAccount.Invalidate(ClientMultiTenantTenantInfoProvider.CacheName);
            Assert.Throws<HttpRequestException>(() => offline.ListTenantResources());
        }

        [Fact]
        public void Member_of_other_tenants_gets_their_public_records_anonymously()
        {
            var directory = new DirectoryHandler();
            // "acme" appears twice in different case; the path assertions below show only one
            // request per tenant.
            var provider = new ClientManyTenantTenantInfoProvider(DeploymentEnvironment.Development, new[] { "acme", "ACME", "pelsavik" }, directory, Stub.BaseUrl + "/tenancy/");

            var tenants = provider.ListTenantResources().ToList();

            Assert.Equal(new[] { "acme", "pelsavik" }, tenants.Select(t => t.TenantId).OrderBy(id => id));
            // Public records come back without an Etag.
            Assert.All(tenants, t => Assert.Null(t.Etag));
            Assert.Equal(new[] { "/tenancy/api/v1/tenants/acme/public", "/tenancy/api/v1/tenants/pelsavik/public" }, directory.Paths.OrderBy(p => p));
            Assert.All(directory.Requests, r => Assert.Null(r.Headers.Authorization));
            // "Acme" resolves to the very object returned by the listing, so lookups ignore case
            // and reuse listed records without another request, as the count of two confirms.
            Assert.Same(tenants.Single(t => t.TenantId == "acme"), provider.GetTenantInfo("Acme"));
            Assert.Equal(2, directory.Requests.Count);
        }

        /// <summary>
        /// The transport: records each request, or fails every send while offline.
        /// </summary>
        private sealed class DirectoryHandler : HttpClientHandler
        {
            public bool Offline { get; set; }

            public ConcurrentQueue<HttpRequestMessage> Requests { get; } = new ConcurrentQueue<HttpRequestMessage>();

            public string[] Paths => Requests.Select(r => r.RequestUri.AbsolutePath).ToArray();

            /// <summary>
            /// Only sends that get through are recorded; an offline send throws before it is
            /// enqueued.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (Offline)
                {
                    throw new HttpRequestException("offline");
                }
                Requests.Enqueue(request);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
