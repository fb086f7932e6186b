/*
 * A success flag plus an error object that is skipped when null on read and write.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class UnregisterResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public Error Error { get; set; }
    }
}
