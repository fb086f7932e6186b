/*
 * Json.NET shape for a hook: trigger id, name, enabled flag, script body and dependencies, linked
 * by its Id. Dependencies is typed as object, so Json.NET fills it with whatever the JSON holds. A
 * JSON object or array arrives as a JToken rather than a typed collection.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System.Diagnostics;

namespace PelsaVik.Services.Access.Contracts.Resources
{    
    [DebuggerDisplay("{Name}")]
    public class HookResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("triggerId")]
        public string TriggerId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("script")]
        public string Script { get; set; }

        [JsonProperty("dependencies")]
        public object Dependencies { get; set; }
        
        public override string LinkId
        {
            get { return Id; }
        }
    }
}
