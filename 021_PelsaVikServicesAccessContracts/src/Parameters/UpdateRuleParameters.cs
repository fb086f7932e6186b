/*
 * Holds a rule update body. Enabled and Order are nullable, so unset stays distinct from false or
 * 0, and null output follows serializer settings.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class UpdateRuleParameters
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("script")]
        public string Script { get; set; }

        [JsonProperty("order")]
        public int? Order { get; set; }
    }
}
