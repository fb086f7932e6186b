/*
 * Builds a tenancy client for a tenant. It asks the configured tenant-info provider for that
 * tenant, takes its service resource named Tenancy, which matches
 * TenancyServiceClient.ServiceName, and passes both on to the client.
 */
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.SDK.Operations;

namespace PelsaVik.Services.Tenancy.SDK
{
    public static class ServiceClientExtensions
    {
        public static TenancyServiceClient Tenancy(this ArcFmServices arcFm, string tenantId)
        {
            var tenantInfo = arcFm.Config.TenantInfoProvider.GetTenantInfo(tenantId);
            var service = tenantInfo.RequiredServiceResource("Tenancy");

            return new TenancyServiceClient(arcFm, service, tenantInfo);
        }
    }
}
