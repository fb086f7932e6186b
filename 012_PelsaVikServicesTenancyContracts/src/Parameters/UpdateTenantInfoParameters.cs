/*
 * Request body for updating a tenant; it holds the editable fields of TenantInfoResource but no
 * id, etag, creation date or data region, and only Auth0Domain is validated.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Parameters
{
    using Common.ResourceObjects;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;

    public class UpdateTenantInfoParameters
    {
        [JsonProperty("isProductionTenant")]
        public bool IsProductionTenant { get; set; }

        [JsonProperty("tenantAlias")]
        public string TenantAlias { get; set; }

        /// <summary>
        /// Required defaults to rejecting null, empty and whitespace values; Url checks the format
        /// of any non-null value.
        /// </summary>
        [JsonProperty("auth0Domain")]
        [Required]
        [Url]
        public string Auth0Domain { get; set; }

        [JsonProperty("resourceGroup")]
        public string ResourceGroup { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("regions")]
        public ICollection<Resources.Region> Regions { get; set; }

        /// <summary>
        /// A bool is never null, so Ignore never drops it on output, and an absent key leaves it
        /// false.
        /// </summary>
        [JsonProperty("isTenantActive", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsTenantActive { get; set; }

        [JsonProperty("auth0Apps", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<Auth0AppInfoResource> Auth0Apps { get; set; }

        [JsonProperty("services", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<ServiceResource> Services { get; set; }
    }
}
