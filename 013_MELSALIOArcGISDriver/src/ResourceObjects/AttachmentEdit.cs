using System;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// Null ContentType, Name, UploadId or data are written as JSON null unless the serializer
  /// settings ignore nulls.
  /// </summary>
  public class AttachmentEdit
  {
    /// <summary>
    /// This is always serialized, and an unset value is sent as Guid.Empty.
    /// </summary>
    [JsonProperty("globalId")]
    public Guid GlobalId { get; set; }

    /// <summary>
    /// The globalId of the parent feature to which the attachment belongs.
    /// </summary>
    [JsonProperty("parentGlobalId")]
    public Guid ParentGlobalId { get; set; }

    /// <summary>
    /// <para>The file MIME or content type; for example, "image/jpeg".</para>
    /// <para>This is only needed when the uploadId or data parameters are used.</para>
    /// </summary>
    [JsonProperty("contentType")]
    public string ContentType { get; set; }

    /// <summary>
    /// The filename with extension. Example: "myImage.jpg".
    /// </summary>
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// A GUID for the attachment (should be unique within the parent table or layer).
    /// </summary>
    [JsonProperty("uploadId")]
    public Guid? UploadId { get; set; }

    /// <summary>
    /// The Base64EncodedData of the file to be uploaded (this can be computed on most programming platforms).
    /// </summary>
    [JsonProperty("data")]
    public string Base64EncodedData { get; set; }
  }
}
