using Newtonsoft.Json;
using System;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// Value-type members such as Size and the Guids keep zero or Guid.Empty when the server omits
  /// them, so a missing value cannot be told apart from a real zero.
  /// </summary>
  public class Attachment
  {
    /// <summary>
    /// The unique ID of the attachment within the table or layer.
    /// </summary>
    /// <remarks>
    /// Do not confuse this with the primary key.
    /// </remarks>
    [JsonProperty("attachmentId")]
    public int AttachmentId { get; set; }

    /// <summary>
    /// A missing globalId leaves Guid.Empty rather than null.
    /// </summary>
    [JsonProperty("globalId")]
    public Guid GlobalId { get; set; }

    /// <summary>
    /// The globalID of the parent to which the attachment belongs.
    /// </summary>
    [JsonProperty("parentGlobalId")]
    public Guid ParentGlobalId { get; set; }

    /// <summary>
    /// The file MIME or content type. Example: "image/jpeg" (not present when the attachment is a folder).
    /// </summary>
    [JsonProperty("contentType")]
    public string ContentType { get; set; }

    /// <summary>
    /// The size (in Bytes) of the attachment (may not be present).
    /// </summary>
    [JsonProperty("size")]
    public long Size { get; set; }

    /// <summary>
    /// The filename with extension.
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// The resource url, for instance: http://myserver/myapp/rest/services/0/18/attachments/1.
    /// </summary>
    [JsonProperty("url")]
    public Uri Url { get; set; }
  }
}
