/*
 * Contract for objects exposing a tenant id, serialized under the JSON name "tenantId".
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Common
{
    public interface ITenantAware
    {
        [JsonProperty("tenantId")]
        string TenantId { get; }
    }
}
