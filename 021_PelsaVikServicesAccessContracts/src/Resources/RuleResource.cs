/*
 * Response shape for a rule, carrying the same fields as the create request plus the rule's Id;
 * the debugger shows Name.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class RuleResource : HypermediaResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("enabled")]
        public bool? Enabled { get; set; }

        [JsonProperty("script")]
        public string Script { get; set; }

        [JsonProperty("order")]
        public int? Order { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("stage")]
        public string Stage { get; set; }

        /// <summary>
        /// Links are keyed on Id, so a rule whose Id is null yields a null link id.
        /// </summary>
        public override string LinkId => Id;
    }
}
