/*
 * Request body for creating a hook. Enabled is a plain bool, so it is always written and reads
 * false when unset; the debugger shows the Name.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    [DebuggerDisplay("{Name}")]
    public class CreateHookParameters
    {
        [JsonProperty("triggerId")]
        public string TriggerId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("script")]
        public string Script { get; set; }
    }
}
