/*
 * Per-layer settings of a replica: the layer number bound from the id key, its QueryOption, the
 * geometry and related-record flags, and a where clause as text.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    public class ReplicaLayerInfo
    {
        [JsonProperty("id")]
        public int LayerId { get; set; }

        [JsonProperty("queryOption")]
        public QueryOption QueryOption { get; set; }

        [JsonProperty("useGeometry")]
        public bool UseGeometry { get; set; }

        [JsonProperty("includeRelated")]
        public bool IncludeRelated { get; set; }

        [JsonProperty("where")]
        public string Where { get; set; }
    }
}
