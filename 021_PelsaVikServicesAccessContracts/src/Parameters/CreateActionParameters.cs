/*
 * Request body for creating an action, serialized by Newtonsoft.Json under the snake_case names
 * given in each attribute. It has no validation attributes, so every property is written as it
 * stands, including null lists.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Resources;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateActionParameters
    {
        [JsonProperty("supported_triggers")]
        public IList<ActionSupportedTrigger> SupportedTriggers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("dependencies")]
        public IList<ActionDependency> Dependencies { get; set; }

        [JsonProperty("runtime")]
        public string Runtime { get; set; }

        [JsonProperty("secrets")]
        public IList<ActionSecret> Secrets { get; set; }
    }
}
