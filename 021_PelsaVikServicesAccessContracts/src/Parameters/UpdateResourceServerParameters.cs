/*
 * Describes the JSON body of a resource server update, where DefaultValueHandling.Ignore omits any
 * member still at its type default. Scalars are declared nullable, so only unset values are
 * dropped and an explicit false or 0 is still sent.
 */
using PelsaVik.Services.Access.Contracts.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    // https://auth0.com/docs/api/management/v2#!/Resource_Servers/patch_resource_servers_by_id
    public class UpdateResourceServerParameters
    {
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("scopes", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<ScopeValue> Scopes { get; set; }

        [JsonProperty("signing_alg", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SigningAlg { get; set; }

        [JsonProperty("signing_secret", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SigningSecret { get; set; }

        [JsonProperty("allow_offline_access", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? AllowOfflineAccess { get; set; }

        /// <summary>
        /// A TokenLifetime of 0 is sent as 0 because the default of int? is null. Only leaving it
        /// unassigned omits token_lifetime.
        /// </summary>
        [JsonProperty("token_lifetime", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? TokenLifetime { get; set; }

        [JsonProperty("skip_consent_for_verifiable_first_party_clients", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? SkipConsentForVerifiableFirstPartyClients { get; set; }

        [JsonProperty("verificationKey", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? VerificationKey { get; set; }

        [JsonProperty("VerificationLocation", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int? VerificationLocation { get; set; }

        /// <summary>
        /// Options passes through as raw JSON. An empty JObject is non-null and is written as {}.
        /// </summary>
        [JsonProperty("options", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JObject Options { get; set; }
    }
}
