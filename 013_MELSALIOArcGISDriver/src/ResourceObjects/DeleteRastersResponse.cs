/*
 * Holds the per-item edit results read from a deleteResults JSON array.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class DeleteRastersResponse
  {
    [JsonProperty("deleteResults")]
    public EditResult[] DeleteResults { get; set; }
  }
}
