namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using System.Diagnostics;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// LayerId is a long here, while summary ids elsewhere are int.
    /// </summary>
    [DebuggerDisplay("LayerID={LayerId}, ServerGen={ServerGen}")]
    public class LayerServerGeneration
    {
        /// <summary>
        ///     Gets the ID of the layer.
        /// </summary>
        [JsonProperty("id")]
        public long LayerId { get; set; }

        /// <summary>
        ///     Gets the server generation number of the associated layer using Per-Layer synchronization. For services that expose
        ///     unversioned ArcGIS Server enterprise geodatabases, this value will be set to zero. For outbound-only, one-way sync
        ///     scenarios with unversioned feature services that expose ArcGIS Server enterprise geodatabases, this value will be set
        ///     to the server generation on the source service instead (value will be a whole number).
        /// </summary>
        [JsonProperty("serverGen")]
        public long ServerGen { get; set; }

        /// <summary>
        /// Written as the member name; a direction name with no matching member makes Json.NET
        /// throw while reading.
        /// </summary>
        [JsonProperty("syncDirection")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReplicaSyncDirection SyncDirection { get; set; }
    }
}
