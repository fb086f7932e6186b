/*
 * Request body for creating a rule. Enabled and Order are nullable and have no ignore setting, so
 * under default serializer settings unset values go out as JSON null.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateRuleParameters
    {
        [JsonProperty("stage")]
        public string Stage { get; set; }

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
