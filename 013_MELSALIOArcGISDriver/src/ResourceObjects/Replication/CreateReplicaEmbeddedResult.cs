namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    ///     Represents the result of an Create Replica Request.
    /// </summary>
    public class CreateReplicaEmbeddedResult
    {
        /// <summary>
        ///     Gets the ID of the replica.
        /// </summary>
        [JsonProperty("replicaId")]
        public Guid ReplicaId { get; set; }

        /// <summary>
        ///     Gets the name of the replica.
        /// </summary>
        [JsonProperty("replicaName")]
        public string ReplicaName { get; set; }

        /// <summary>
        ///     Gets the owner of the replica.
        /// </summary>
        [JsonProperty("replicaOwner")]
        public string ReplicaOwner { get; set; }

        /// <summary>
        ///     Gets the sync model of the replica (<see cref="ResourceObjects.Replication.SyncModel.PerReplica" /> or
        ///     <see cref="ResourceObjects.Replication.SyncModel.PerLayer" />).
        /// </summary>
        [JsonProperty("syncModel")]
        [JsonConverter(typeof(StringEnumConverter))]
        public SyncModel SyncModel { get; set; }

        /// <summary>
        ///     Gets the server generation number of the replica.
        ///     For services that expose unversioned ArcGIS Server enterprise geodatabases, this value will be set to zero.
        ///     For outbound-only, one-way sync scenarios with unversioned feature services that expose ArcGIS Server enterprise
        ///     geodatabases, this value will be set to the server generation on the source service instead (value will be a
        ///     whole number).
        /// </summary>
        [JsonProperty("replicaServerGen")]
        public long ReplicaServerGen { get; set; }

        /// <summary>
        ///     Only applies if the sync model of the replica is <see cref="ResourceObjects.Replication.SyncModel.PerLayer" />.
        /// </summary>
        [JsonProperty("layerServerGens", NullValueHandling = NullValueHandling.Ignore)]
        public LayerServerGeneration[] LayerServerGenerations { get; set; }

        /// <summary>
        /// Each entry carries a layer id with its features and attachments; null when absent.
        /// Unlike LayerServerGenerations, a null here is still written out as null.
        /// </summary>
        [JsonProperty("layers")]
        public EmbeddedReplicaLayer[] Layers { get; set; }
    }
}
