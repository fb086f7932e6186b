/*
 * Request body for creating a resource server, where Identifier is the only required member. Every
 * other member carries DefaultValueHandling.Ignore, but the value types here are nullable and so
 * default to null. As a result, 0 and false are still sent, while an unset value is left out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Access.Contracts.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateResourceServerParameters
    {
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// When validation runs, Required rejects a null, empty or whitespace-only identifier.
        /// </summary>
        [Required]
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("scopes", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<ScopeValue> Scopes { get; set; }

        [JsonProperty("signing_alg", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SigningAlg { get; set; }

        [JsonProperty("signing_secret", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string SigningSecret { get; set; }

        [JsonProperty("allow_offline_access", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool? AllowOfflineAccess { get; set; }

        /// <summary>
        /// A TokenLifetime of 0 differs from the null default and is written as 0; only null is
        /// dropped.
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
        /// This arbitrary JSON object is passed through as is, and a null value omits the options
        /// key.
        /// </summary>
        [JsonProperty("options", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JObject Options { get; set; }
    }
}
