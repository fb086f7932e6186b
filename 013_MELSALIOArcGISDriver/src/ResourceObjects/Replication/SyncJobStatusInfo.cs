namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using System;
    using Converters;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// ResultUrl and Error are present only for completed or failed jobs, so both may be null.
    /// </summary>
    public class SyncJobStatusInfo
    {
        [JsonProperty("transportType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public TransportType TransportType { get; set; }

        [JsonProperty("responseType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReplicaResponseType ResponseType { get; set; }

        [JsonProperty("replicaName")]
        public string ReplicaName { get; set; }

        /// <summary>
        ///     This property only exists if <see cref="Status" /> is <see cref="ReplicaSyncStatus.Completed" />
        ///     and <see cref="ResponseType" /> is <see cref="ReplicaResponseType.Data" />.
        /// </summary>
        [JsonProperty("resultUrl")]
        public Uri ResultUrl { get; set; }

        /// <summary>
        /// An absent timestamp skips the converter and leaves default(DateTimeOffset).
        /// </summary>
        [JsonProperty("submissionTime")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset SubmissionTime { get; set; }

        [JsonProperty("lastUpdatedTime")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset LastUpdatedTime { get; set; }

        /// <summary>
        /// A status name with no matching member makes Json.NET throw while reading.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReplicaSyncStatus Status { get; set; }

        /// <summary>
        ///     This property only exists if <see cref="Status" /> is <see cref="ReplicaSyncStatus.Failed" />.
        /// </summary>
        [JsonProperty("error")]
        public Error Error { get; set; }
    }
}
