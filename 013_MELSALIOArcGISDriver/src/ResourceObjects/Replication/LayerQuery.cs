/*
 * Per-layer filter for replica creation, written as JSON with unset or default members left out.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using System.ComponentModel;
    using Newtonsoft.Json;

    public class LayerQuery
    {
        [JsonProperty("where", NullValueHandling = NullValueHandling.Ignore)]
        public string Where { get; set; }

        /// <summary>
        /// DefaultValueHandling.Ignore drops the key while the value is true, so only useGeometry
        /// false is written; the initializer keeps a new object at true, matching DefaultValue, and
        /// includeRelated works the same way.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("useGeometry", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool UseGeometry { get; set; } = true;

        [JsonProperty("queryOption", NullValueHandling = NullValueHandling.Ignore)]
        public QueryOption QueryOption { get; set; }

        [DefaultValue(true)]
        [JsonProperty("includeRelated", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IncludeRelated { get; set; } = true;
    }
}
