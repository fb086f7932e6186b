using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// deleteAttachmentResults provides a result for each deleteAttachment operation. (JSON format.)
  /// </summary>
  /// <see href="http://resources.arcgis.com/en/help/rest/apiref/fsedits.html#deleteattachments" />
  public class DeleteAttachmentResponse
  {
    /// <summary>
    /// EnsureSuccess throws on the first entry here that failed.
    /// </summary>
    [JsonProperty("deleteAttachmentResults")]
    public EditResult[] DeleteAttachmentResults { get; set; }
  }
}
