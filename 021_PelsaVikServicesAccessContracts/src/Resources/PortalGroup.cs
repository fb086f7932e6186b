/*
 * Json.NET shape for a group's title and id. DefaultValueHandling.Ignore leaves null values out of
 * the JSON written.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class PortalGroup
    {
        [JsonProperty("title", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Title { get; set; }
            
        [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Id { get; set; }
    }
}
