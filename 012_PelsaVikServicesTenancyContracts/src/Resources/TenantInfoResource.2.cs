using System.Collections.Generic;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Tenancy.Contracts.Resources
{
    /// <summary>
    /// The link id follows TenantId, so a tenant without an id set has a null link id.
    /// </summary>
    public class TenantInfoResource : LinkResourceCollection
    {
        /// <summary>
        /// overriding the concrete LinkId from LinkResourceCollection
        /// </summary>
        public override string LinkId => TenantId;

        /// <summary>
        /// indicates whether this tenant is associated to the live production AWS/Databse environment
        /// </summary>
        public bool IsProductionTenant { get; set; }

        /// <summary>
        /// returns tenant alias
        /// </summary>
        public string TenantAlias { get; set; }

        /// <summary>
        /// returns tenant id
        /// </summary>
        public string TenantId { get; set; }

        /// <summary>
        /// returns auth0 domain
        /// </summary>
        public string Auth0Domain { get; set; }

        /// <summary>
        /// Available Auth0 Apps assigned to this tenant
        /// </summary>
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        /// <summary>
        /// List of services, available to be consumed by this tenant
        /// </summary>
        public IEnumerable<ServiceResource> Services { get; set; }
    }
}
