/*
 * Add, update and delete results of one edit request. Each array stays null when its JSON key is
 * missing, and null arrays are omitted when written.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class EditResultSet
  {
    [JsonProperty("addResults", NullValueHandling = NullValueHandling.Ignore)]
    public EditResult[] AddResults { get; set; }

    [JsonProperty("updateResults", NullValueHandling = NullValueHandling.Ignore)]
    public EditResult[] UpdateResults { get; set; }

    [JsonProperty("deleteResults", NullValueHandling = NullValueHandling.Ignore)]
    public EditResult[] DeleteResults { get; set; }
  }
}
