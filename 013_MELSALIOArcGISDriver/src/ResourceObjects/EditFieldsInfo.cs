/*
 * Names the layer fields that hold creation and edit dates and users, plus the realm, read from
 * editFieldsInfo JSON; each is null when absent.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class EditFieldsInfo
  {
    [JsonProperty("creationDateField")]
    public string CreationDateField { get; set; }

    [JsonProperty("creatorField")]
    public string CreatorField { get; set; }

    [JsonProperty("editDateField")]
    public string EditDateField { get; set; }

    [JsonProperty("editorField")]
    public string EditorField { get; set; }

    [JsonProperty("realm")]
    public string Realm { get; set; }
  }
}
