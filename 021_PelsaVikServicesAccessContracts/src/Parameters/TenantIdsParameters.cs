/*
 * Request body carrying a list of tenant ids; the list starts empty, so it serializes as [] when
 * unset.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class TenantIdsParameters
    {
        [JsonProperty("tenantIds")]
        public List<string> TenantIds { get; set; } = new List<string>();
    }
}
