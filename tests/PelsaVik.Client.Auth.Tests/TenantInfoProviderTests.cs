using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.Client.Auth;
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
            BlobCache.ApplicationName ??= "PelsaVik.Client.Auth.Tests";
        }

        [Fact]
        public async Task Operating_tenant_user_lists_every_tenant_and_falls_back_to_the_cached_list_offline()
        {
            await BlobCache.UserAccount.Invalidate(ClientMultiTenantTenantInfoProvider.CacheName);
            var directory = new DirectoryHandler(Stub.BaseUrl);
            var authenticator = Stub.ServiceClient("https://tenancy.api.example/api/v1/");
            var provider = new ClientMultiTenantTenantInfoProvider(DeploymentEnvironment.Production, authenticator, directory);

            Assert.Equal("acme", provider.GetTenantInfo("acme").TenantId);
            Assert.Equal("/tenancy/api/v1/tenants/acme", directory.Paths.Single());
            Assert.Equal(new[] { "acme", "pelsavik" }, provider.ListTenantResources().Select(t => t.TenantId).OrderBy(id => id));
            Assert.All(directory.Requests, r => Assert.Equal("Bearer", r.Headers.Authorization?.Scheme));

            directory.Offline = true;
            var offline = new ClientMultiTenantTenantInfoProvider(DeploymentEnvironment.Production, authenticator, directory);
            Assert.Equal(new[] { "acme", "pelsavik" }, offline.ListTenantResources().Select(t => t.TenantId).OrderBy(id => id));
            Assert.Equal(new Uri(Stub.BaseUrl + "/kv/"), ((TenantInfoResource)offline.GetTenantInfo("PELSAVIK")).RequiredServiceResource("KvStorage").Url);

            await BlobCache.UserAccount.Invalidate(ClientMultiTenantTenantInfoProvider.CacheName);
            Assert.Throws<HttpRequestException>(() => offline.ListTenantResources());
        }

        [Fact]
        public void Member_of_other_tenants_gets_their_public_records_anonymously()
        {
            var directory = new DirectoryHandler(Stub.BaseUrl);
            var provider = new ClientManyTenantTenantInfoProvider(DeploymentEnvironment.Development, new[] { "acme", "ACME", "pelsavik" }, directory);

            var tenants = provider.ListTenantResources().ToList();

            Assert.Equal(new[] { "acme", "pelsavik" }, tenants.Select(t => t.TenantId).OrderBy(id => id));
            Assert.All(tenants, t => Assert.Null(t.Etag));
            Assert.Equal(new[] { "/tenancy/api/v1/tenants/acme/public", "/tenancy/api/v1/tenants/pelsavik/public" }, directory.Paths.OrderBy(p => p));
            Assert.All(directory.Requests, r => Assert.Null(r.Headers.Authorization));
            Assert.Same(tenants.Single(t => t.TenantId == "acme"), provider.GetTenantInfo("Acme"));
            Assert.Equal(2, directory.Requests.Count);
        }

        /// <summary>
        /// The transport: sends what is meant for the well-known tenancy services to the stub's
        /// tenancy service, or fails every send while offline.
        /// </summary>
        private sealed class DirectoryHandler : HttpClientHandler
        {
            private readonly string _tenancy;

            public DirectoryHandler(string baseUrl)
            {
                _tenancy = baseUrl + "/tenancy/";
            }

            public bool Offline { get; set; }

            public ConcurrentQueue<HttpRequestMessage> Requests { get; } = new ConcurrentQueue<HttpRequestMessage>();

            public string[] Paths => Requests.Select(r => r.RequestUri.AbsolutePath).ToArray();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (Offline)
                {
                    throw new HttpRequestException("offline");
                }
                var original = request.RequestUri.ToString();
                foreach (var known in new[] { WellknownTenancyServiceUrl.Production, WellknownTenancyServiceUrl.Development })
                {
                    if (original.StartsWith(known + "/"))
                    {
                        request.RequestUri = new Uri(_tenancy + original.Substring(known.Length + 1));
                    }
                }
                Requests.Enqueue(request);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
