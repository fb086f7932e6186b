/*
 * JSON resource pairing a tenant id with an Auth0 API key, mapped by camelCase property names.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Resources
{
    public class AdditionalTenantInfoResource
    {
        [JsonProperty("auth0ApiKey")]
        public string Auth0ApiKey { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
