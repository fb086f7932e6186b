using System.Diagnostics;
using Newtonsoft.Json;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Models
{
    [DebuggerDisplay("{Id}")]
    public class FeedVersionsResource 
    {
        /// <summary>
        /// Set from the storage key after parsing, replacing any id in the JSON.
        /// </summary>
        public string Id { get; set; } 
        [JsonProperty("auth0Apps")]
        public ICollection<string> Auth0Apps { get; set; }
        
        [JsonProperty("plugins")]
        public ICollection<PluginMetadata> Plugins { get; set; }
    }
}
