/*
 * Looks up a tenant's service discovery entries by service name. Variants return null, throw, or
 * fall back to an empty URL or a default audience.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Common.Extensions
{
    public static class TenantInfoExtensions
    {
        public static ServiceResource ServiceResource(this ITenantInfo tenantInfo, string serviceName)
        {
            // A null Services list gives null. Names match ignoring case, and the first match
            // wins.
            return tenantInfo.Services?.FirstOrDefault(a =>
                a.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
        }

        public static ServiceResource RequiredServiceResource(this ITenantInfo tenantInfo, string serviceName)
        {
            if (tenantInfo == null)
            {
                throw new ArgumentNullException(nameof(tenantInfo));
            }

            if (serviceName == null)
            {
                throw new ArgumentNullException(nameof(serviceName));
            }

            // A missing service throws ServiceDiscoveryException naming the tenant alias.
            return tenantInfo.ServiceResource(serviceName) ??
                   throw new ServiceDiscoveryException(
                       $"Service name '{serviceName}' must be configured for tenant '{tenantInfo.TenantAlias}'");
        }

        public static string ServiceResourceUrl(this ITenantInfo tenantInfo, string serviceName)
        {
            // Returns an empty string, not null, when either the service or its Url is missing.
            return tenantInfo.ServiceResource(serviceName)?.Url?.ToString() ?? string.Empty;
        }

        public static string GetAudience(this ITenantInfo resource, string service)
        {
            // Unlike the lookups above, this match is case-sensitive and Services is not
            // null-checked.
            return resource.Services.FirstOrDefault(a => a.Name == service)?.Auth0ApiIdentifier ??
                   "https://api-audience.example/api/v1/";

        }
    }
}
