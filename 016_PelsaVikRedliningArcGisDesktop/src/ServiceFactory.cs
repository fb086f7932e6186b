/*
 * Builds a redlining client for a tenant, taking its base URL from the tenant's service entry
 * named "Redlining". Each call creates a new client and nothing is cached; RedlineManager calls it
 * during initialization and keeps the result.
 */
using System.ComponentModel.Composition;
using PelsaVik.Redlining.ArcGisDesktop.Extensions;
using RedliningServiceClient = PelsaVik.Redlining.SDK.RedliningServiceClient;
using RedliningConfig = PelsaVik.Services.Common.SDK.Config;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Redlining.ArcGisDesktop
{
    [Export(typeof(ServiceFactory))]
    public class ServiceFactory
    {
        public RedliningServiceClient BuildRedliningClient(TenantInfoResource tenantInfo)
        {
            var redliningService = tenantInfo.ServiceResource("Redlining");
            return new RedliningServiceClient(
                new RedliningConfig
                {
                    BaseUrl = redliningService.Url.ToString()
                });
        }
    }
}
