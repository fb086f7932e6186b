using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;

namespace PelsaVik.Tests
{
    /// <summary>
    /// The stub server's key-value storage as its seeded callers reach it; for the test projects that
    /// reference the KvStorage SDK (included with &lt;Compile Include="../Shared/KvStorage/*.cs" /&gt;).
    /// </summary>
    public static class KvStorageClients
    {
        public const string Audience = "https://kv.api.example/api/v1/";

        /// <summary>The seeded service client (tenant pelsavik) or, with an email, the seeded user (tenant acme).</summary>
        public static KvStorageClient Client(StubServer stub, string email = null)
        {
            var client = new KvStorageClient(new Config { BaseUrl = stub.BaseUrl + "/kv/" });
            if (email == null)
            {
                client.UseAuthenticator(stub.ServiceClient(Audience));
            }
            else
            {
                client.UseAuthenticator(new UsernamePasswordAuthenticator(email, "Passw0rd!", "solution-center-app", stub.BaseUrl + "/auth/"));
            }

            return client;
        }
    }

    /// <summary>
    /// The tenants' public records, read anonymously from the stub's tenancy service.
    /// </summary>
    public sealed class PublicTenants : ITenantInfoProvider
    {
        private readonly TenancyServiceClient _tenancy;

        public PublicTenants(string baseUrl)
        {
            _tenancy = new TenancyServiceClient(new Config { BaseUrl = baseUrl + "/tenancy/" });
            _tenancy.UseAnonymous();
        }

        public ITenantInfo GetTenantInfo(string tenantId) => _tenancy.Tenants.GetPublicAsync(tenantId).GetAwaiter().GetResult();
    }
}
