using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// <para>addResult provides information about the success of an adding an attachment to a feature. The attachmentId parameter corresponds to the unique ID of the attachment within the table or layer and the objectID is the feature ID of the attachment files.</para>
  /// <para>(JSON format ArcGIS 10.3 and later.)</para>
  /// </summary>
  /// <see href="http://resources.arcgis.com/en/help/rest/apiref/fsedits.html#addAttachment" />
  public class AddAttachmentResponse
  {
    /// <summary>
    /// <para>addResult provides information about the success of an adding an attachment to a feature. The attachmentId parameter corresponds to the unique ID of the attachment within the table or layer and the objectID is the feature ID of the attachment files.</para>
    /// <para>(JSON format ArcGIS 10.3 and later.)</para>
    /// </summary>
    /// <see href="http://resources.arcgis.com/en/help/rest/apiref/fsedits.html#addAttachment" />
    [JsonProperty("addAttachmentResult")]
    public EditResult AddAttachmentResult { get; set; }
  }
}
