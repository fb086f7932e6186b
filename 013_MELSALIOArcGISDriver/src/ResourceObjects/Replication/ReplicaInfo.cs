/*
 * Describes a replica as read from JSON, including its generation numbers, dates, spatial
 * reference and per-layer settings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    public class ReplicaInfo
    {
        [JsonProperty("replicaId")]
        public Guid ReplicaId { get; set; }

        [JsonProperty("replicaName")]
        public string ReplicaName { get; set; }

        [JsonProperty("replicaOwner")]
        public string ReplicaOwner { get; set; }

        /// <summary>
        /// The sync model is read and written by enum member name through StringEnumConverter.
        /// </summary>
        [JsonProperty("syncModel")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SyncModel SyncModel { get; set; }

        [JsonProperty("replicaServerGen")]
        public long ReplicaServerGen { get; set; }

        /// <summary>
        /// A null array is left out when writing and ignored when reading.
        /// </summary>
        [JsonProperty("layerServerGens", NullValueHandling = NullValueHandling.Ignore)]
        public LayerServerGeneration[] LayerServerGenerations { get; set; }

        /// <summary>
        /// Both dates are Unix millisecond timestamps converted by UnixTimestampMillisConverter.
        /// </summary>
        [JsonProperty("creationDate")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset CreationDate { get; set; }

        [JsonProperty("lastSyncDate")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset LastSyncDate { get; set; }

        [JsonProperty("returnAttachments")]
        public bool ReturnAttachments { get; set; }

        [JsonProperty("spatialReference")]
        public SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// Geometry stays a raw JToken, so any geometry shape is accepted without being parsed.
        /// </summary>
        [JsonProperty("geometry")]
        public JToken Geometry { get; set; }

        [JsonProperty("layers")]
        public ReplicaLayerInfo[] Layers { get; set; }
    }
}
