/*
 * Settable data holder for ITenantInfo: a tenant's identity and production flag, its Auth0 domain
 * and apps, and its discovered services.
 */
using System.Collections.Generic;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Redlining.WinService.Security
{
    public class TenantInfo : ITenantInfo
    {
        public bool IsProductionTenant { get; set; }
        public string TenantAlias { get; set; }
        public string TenantId { get; set; }
        public string Auth0Domain { get; set; }
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }
        public IEnumerable<ServiceResource> Services { get; set; }
    }
}
