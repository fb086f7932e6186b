/*
 * Request body for updating an action. It carries the same members and JSON names as the create
 * request, except supported_triggers, which this type does not include.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Resources;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class UpdateActionParameters 
    {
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
