/*
 * Three flags read from allowOthersToUpdate, allowOthersToDelete and allowOthersToQuery; any key
 * the JSON omits stays false.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class OwnershipBasedAccessControl
    {
        [JsonProperty("allowOthersToUpdate")]
        public bool AllowOthersToUpdate { get; set; }

        [JsonProperty("allowOthersToDelete")]
        public bool AllowOthersToDelete { get; set; }

        [JsonProperty("allowOthersToQuery")]
        public bool AllowOthersToQuery { get; set; }
    }
}
