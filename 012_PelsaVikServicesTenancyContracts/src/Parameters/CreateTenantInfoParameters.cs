/*
 * Request body for creating a tenant, with camelCase JSON keys and DataAnnotations checks on the
 * Auth0 fields and services.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Parameters
{
    using Common.ResourceObjects;
    using Newtonsoft.Json;
    using Resources;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class CreateTenantInfoParameters
    {
        [JsonProperty("isProductionTenant")]
        public bool IsProductionTenant { get; set; }

        [JsonProperty("tenantAlias")]
        public string TenantAlias { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("resourceGroup")]
        public string ResourceGroup { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// AllowEmptyStrings false rejects null, empty and whitespace values; Url alone would
        /// accept null.
        /// </summary>
        [JsonProperty("auth0Domain")]
        [Required(AllowEmptyStrings = false)]
        [Url]
        public string Auth0Domain { get; set; }

        /// <summary>
        /// With no JsonProperty, this key follows the serializer's default naming instead of a
        /// fixed camelCase name.
        /// </summary>
        public ICollection<Region> Regions { get; set; }

        /// <summary>
        /// Required rejects only null, so an empty list still passes; Ignore leaves a null list out
        /// of serialized output.
        /// </summary>
        [JsonProperty("auth0Apps", NullValueHandling = NullValueHandling.Ignore)]
        [Required]
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        [JsonProperty("services", NullValueHandling = NullValueHandling.Ignore)]
        [Required]
        public IEnumerable<ServiceResource> Services { get; set; }

        [JsonProperty("dataRegionId", NullValueHandling = NullValueHandling.Ignore)]
        public string DataRegionId { get; set; }
    }
}
