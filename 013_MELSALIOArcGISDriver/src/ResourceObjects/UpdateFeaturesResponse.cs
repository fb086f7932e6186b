/*
 * Holds one EditResult per feature in the updateResults array.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class UpdateFeaturesResponse
    {
        [JsonProperty("updateResults")]
        public EditResult[] UpdateResults { get; set; }
    }
}
