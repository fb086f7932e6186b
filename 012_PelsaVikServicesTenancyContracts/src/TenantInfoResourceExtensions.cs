/*
 * Extension methods on TenantInfoResource: three pass the resource and a service name straight to
 * Common.Extensions.TenantInfoExtensions, and ForUpdate turns a tenant record into update
 * parameters.
 */
namespace PelsaVik.Services.Tenancy.Contracts
{
    using PelsaVik.Services.Common.ResourceObjects;
    using PelsaVik.Services.Tenancy.Contracts.Parameters;
    using PelsaVik.Services.Tenancy.Contracts.Resources;

    public static class TenantInfoResourceExtensions
    {
        public static ServiceResource ServiceResource(this TenantInfoResource tenantInfo, string serviceName)
        {
            return Common.Extensions.TenantInfoExtensions.ServiceResource(tenantInfo, serviceName);
        }

        public static string ServiceResourceUrl(this TenantInfoResource tenantInfo, string serviceName)
        {
            return Common.Extensions.TenantInfoExtensions.ServiceResourceUrl(tenantInfo, serviceName);
        }

        public static string GetAudience(this TenantInfoResource resource, string service)
        {
            return Common.Extensions.TenantInfoExtensions.GetAudience(resource, service);
        }

        /// <summary>
        /// Copies each field that UpdateTenantInfoParameters has; TenantId, Etag, DateCreated and
        /// DataRegionId have no counterpart there and are left behind.
        /// </summary>
        public static UpdateTenantInfoParameters ForUpdate(this TenantInfoResource resource)
        {
            // Collections are assigned by reference, not copied, so changing an item in Auth0Apps,
            // Regions or Services, or adding to Regions, also changes the source resource.
            return new UpdateTenantInfoParameters
                {
                    IsProductionTenant = resource.IsProductionTenant,
                    Auth0Apps = resource.Auth0Apps,
                    Auth0Domain = resource.Auth0Domain,
                    Comments = resource.Comments,
                    Regions = resource.Regions,
                    ResourceGroup = resource.ResourceGroup,
                    Services = resource.Services,
                    IsTenantActive = resource.IsTenantActive,
                    TenantAlias = resource.TenantAlias
                };
        }
    }
}
