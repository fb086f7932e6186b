/*
 * Full tenant record returned as a hypermedia resource, mapped to camelCase JSON keys; optional
 * fields are omitted when null, and the tenant id doubles as the resource's link id.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Resources
{
    using Common.ResourceObjects;
    using Common.Security;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class TenantInfoResource : HypermediaResource, ITenantInfo
    {
        [JsonProperty("isProductionTenant")]
        public bool IsProductionTenant { get; set; }

        [JsonProperty("tenantAlias")]
        public string TenantAlias { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("auth0Domain")]
        public string Auth0Domain { get; set; }

        [JsonProperty("resourceGroup", NullValueHandling = NullValueHandling.Ignore)]
        public string ResourceGroup { get; set; }

        [JsonProperty("regions", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<Region> Regions { get; set; }

        [JsonProperty("comments", NullValueHandling = NullValueHandling.Ignore)]
        public string Comments { get; set; }

        /// <summary>
        /// Non-nullable bool: Ignore never omits it, and an absent key reads as false.
        /// </summary>
        [JsonProperty("isTenantActive", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsTenantActive { get; set; }

        /// <summary>
        /// When absent from input, this keeps DateTimeOffset's default value, the minimum date.
        /// </summary>
        [JsonProperty("dateCreated")]
        public DateTimeOffset DateCreated { get; set; }

        [JsonProperty("etag")]
        public string Etag { get; set; }

        [JsonProperty("auth0Apps", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        [JsonProperty("services", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<ServiceResource> Services { get; set; }

        /// <summary>
        /// DataRegionId appears here and in creation parameters but not in update parameters, so
        /// ForUpdate drops it.
        /// </summary>
        [JsonProperty("dataRegionId", NullValueHandling = NullValueHandling.Ignore)]
        public string DataRegionId { get; set; }

        /// <summary>
        /// Link identity is the tenant id, so a null TenantId gives a null LinkId.
        /// </summary>
        public override string LinkId => TenantId;
    }
}
