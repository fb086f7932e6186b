namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    ///     Represents the download result of an Create Replica Request.
    /// </summary>
    public class CreateReplicaDownloadableResult
    {
        /// <summary>
        /// Without StringEnumConverter both enums here are written as numbers, though Json.NET
        /// still reads member names.
        /// </summary>
        [JsonProperty("transportType")]
        public TransportType TransportType { get; set; }

        [JsonProperty("responseType")]
        public ReplicaResponseType ResponseType { get; set; }

        /// <summary>
        ///     Gets the URL.
        /// </summary>
        /// <remarks>
        ///     Used only if the response type of the createReplica request is set to Downloadable and the transport type is
        ///     URL.
        /// </remarks>
        [JsonProperty("URL")]
        public Uri Url { get; set; }
    }
}
