using System;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class EditResult
  {
    /// <summary>
    /// Object ID can either be a row ID (in the case of a Geodatabase source) or a machine-readable object ID (typically in the database of the data source.)
    /// </summary>
    [JsonProperty("objectId")]
    public int ObjectId { get; set; }

    [JsonProperty("globalId", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? GlobalId { get; set; }

    [JsonProperty("success")]
    public bool Success { get; set; }

    /// <summary>
    /// Null when absent and omitted on write. EnsureSuccess stands in an error naming the object
    /// when it is null.
    /// </summary>
    [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
    public EditResultError Error { get; set; }
  }
}
