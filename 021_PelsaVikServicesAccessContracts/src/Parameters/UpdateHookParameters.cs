using Newtonsoft.Json;
using System.Diagnostics;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// The parameters to pass to the update hook command
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class UpdateHookParameters
    {
        /// <summary>
        /// The name of the hook
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// True if the hook is enabled otherwise false
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The script which will be executed by the hook
        /// </summary>
        [JsonProperty("script")]
        public string Script { get; set; }
    }
}
