/*
 * Code and description of a failed edit, read from an edit result's error object.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class EditResultError
  {
    [JsonProperty("code")]
    public int Code { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }
  }
}
