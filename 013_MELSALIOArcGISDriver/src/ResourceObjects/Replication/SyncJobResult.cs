/*
 * Holds the status URL returned for a submitted sync job.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using System;
    using Newtonsoft.Json;

    public class SyncJobResult
    {
        [JsonProperty("statusUrl")]
        public Uri JobStatusUrl { get; set; }
    }
}
