using Newtonsoft.Json;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Models
{
    /// <summary>
    /// A per-package opt-in. PackageId is compared with the plugin's feed Id.
    /// </summary>
    public class EarlyAccessResource
    {
        [JsonProperty("packageId")]
        public string PackageId { get; set; }

        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}
