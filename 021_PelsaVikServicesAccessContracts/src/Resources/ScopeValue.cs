/*
 * A single scope value with its description, used in both resource server requests and responses.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class ScopeValue
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
