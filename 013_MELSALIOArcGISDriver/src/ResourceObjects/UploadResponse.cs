/*
 * Upload outcome: a success flag and the UploadItem describing what was stored.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class UploadResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("item")]
        public UploadItem Item { get; set; }
    }
}
