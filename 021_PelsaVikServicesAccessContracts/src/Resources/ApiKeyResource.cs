/*
 * Json.NET shape for an API key: name, role names, client credentials and tenant, with camelCase
 * JSON keys. LinkId returns ClientId, so the client id, not the name, identifies the key in links.
 * The debugger shows the key by Name.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System.Collections.Generic;
using System.Diagnostics;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [DebuggerDisplay("{Name}")]
    public class ApiKeyResource : HypermediaResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("roles")]
        public IEnumerable<string> Roles { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
        
        public override string LinkId
        {
            get { return ClientId; }
        }
    }
}
