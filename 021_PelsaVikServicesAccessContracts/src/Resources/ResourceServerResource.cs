/*
 * Response shape for a resource server. Its JSON names are camelCase, such as signingAlg, while
 * the create request uses snake_case, such as signing_alg, so the same field is read and written
 * under different keys. The tokenLifetimeForWeb field appears only here.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class ResourceServerResource : HypermediaResource
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("scopes")]
        public System.Collections.Generic.IEnumerable<ScopeValue> Scopes { get; set; }

        [JsonProperty("signingAlg")]
        public string SigningAlg { get; set; }

        [JsonProperty("signingSecret")]
        public string SigningSecret { get; set; }

        [JsonProperty("allowOfflineAccess")]
        public bool? AllowOfflineAccess { get; set; }

        [JsonProperty("skipConsentForVerifiableFirstPartyClients")]
        public bool? SkipConsentForVerifiableFirstPartyClients { get; set; }

        [JsonProperty("tokenLifetime")]
        public int? TokenLifetime { get; set; }

        [JsonProperty("tokenLifetimeForWeb")]
        public int? TokenLifetimeForWeb { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The hypermedia link id is the server's Id, not its Identifier.
        /// </summary>
        public override string LinkId => Id;
    }
}
