/*
 * JSON shape of an Auth0 application. Name and client id are always written, while the secret and
 * public key are left out when null.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    public class Auth0AppInfoResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("clientId")]
        public string ClientId { get; set; }
        [JsonProperty("clientSecret", NullValueHandling = NullValueHandling.Ignore)]
        public string ClientSecret { get; set; }
        [JsonProperty("publicKey", NullValueHandling = NullValueHandling.Ignore)]
        public string PublicKey { get; set; }
    }
}
