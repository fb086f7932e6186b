/*
 * Describes one tenant for a hypermedia response: its production flag, alias, id, Auth0 domain and
 * apps, and its services, all set through properties after construction.
 */
using System.Collections.Generic;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Tenancy.Contracts.Resources
{
    public class TenantInfoResource : HypermediaResource
    {
        public TenantInfoResource()
        {
        }

        public bool IsProductionTenant { get; set; }

        public string TenantAlias { get; set; }

        public string TenantId { get; set; }

        public string Auth0Domain { get; set; }

        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        public IEnumerable<ServiceResource> Services { get; set; }

        /// <summary>
        /// The link id is read from TenantId each time it is requested, so it stays null until
        /// TenantId is set and follows any later change to it.
        /// </summary>
        public override string LinkId => TenantId;
    }
}
