using System.Diagnostics;
using Newtonsoft.Json;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Models
{
    [DebuggerDisplay("{Id}")]
    public class PluginMetadata
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("iconUrl")]
        public string IconUrl { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("contracts")]
        public string Contracts { get; set; }

        [JsonProperty("releaseNotes")]
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// Set during feed loading, not from JSON. It chooses which store the package is downloaded
        /// from.
        /// </summary>
        public bool IsGlobalPlugin { get; set; }

        /// <summary>
        /// Overwritten during feed loading with the owning feed's apps.
        /// </summary>
        public ICollection<string> Auth0Apps { get; set; }
    }
}
