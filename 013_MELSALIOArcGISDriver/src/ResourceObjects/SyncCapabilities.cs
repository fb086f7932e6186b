/*
 * Six sync feature flags for a service, such as per-layer or per-replica sync, async and rollback
 * on failure; each key missing from the JSON stays false.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class SyncCapabilities
    {
        [JsonProperty("supportsRegisteringExistingData")]
        public bool SupportsRegisteringExistingData { get; set; }

        [JsonProperty("supportsSyncDirectionControl")]
        public bool SupportsSyncDirectionControl { get; set; }

        /// <summary>
        /// Per-layer and per-replica support are separate flags, so both can be true at once.
        /// </summary>
        [JsonProperty("supportsPerLayerSync")]
        public bool SupportsPerLayerSync { get; set; }

        [JsonProperty("supportsPerReplicaSync")]
        public bool SupportsPerReplicaSync { get; set; }

        [JsonProperty("supportsRollbackOnFailure")]
        public bool SupportsRollbackOnFailure { get; set; }

        [JsonProperty("supportsAsync")]
        public bool SupportsAsync { get; set; }
    }
}
