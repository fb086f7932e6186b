/*
 * Wraps the single EditResult for an attachment update, not an array.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class UpdateAttachmentResponse
    {
        [JsonProperty("updateAttachmentResult")]
        public EditResult UpdateAttachmentResult { get; set; }
    }
}
