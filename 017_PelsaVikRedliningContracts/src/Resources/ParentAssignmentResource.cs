/*
 * Wraps a single href string and is used as an assignment's parent.
 */
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class ParentAssignmentResource
    {
        [JsonProperty("href")]
        public string HRef { get; set; }
    }
}
