/*
 * Per-tenant settings: alias, production flag, Auth0 domain and apps, and service endpoints.
 */
using System.Collections.Generic;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Common.Security
{
    public interface ITenantInfo : ITenantAware
    {
        string TenantAlias { get; }
        bool IsProductionTenant { get; }
        string Auth0Domain { get; }
        IEnumerable<Auth0AppInfoResource> Auth0Apps { get; }
        /// <summary>
        /// DefaultRoleMapper picks the entry here named "Access".
        /// </summary>
        IEnumerable<ServiceResource> Services { get; }
    }
}
