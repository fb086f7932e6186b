using System.ComponentModel;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class FeatureServiceLayerSummary : IServiceLayerIdentifier
  {
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// An array of sublayer ids, or an empty array if there are no sublayers in the returned layer/table.
    /// </summary>
    /// <remarks>Changed to nullable as it is not included in the Vague Feature Service request</remarks>
    [ArcGisVersion("10.5")]
    [JsonProperty("subLayerIds", NullValueHandling = NullValueHandling.Ignore)]
    public int[] SubLayerIds { get; set; }

    /// <summary>
    /// A zero scale is left out when writing, because it equals the declared default.
    /// </summary>
    [ArcGisVersion("10.5")]
    [DefaultValue(0)]
    [JsonProperty("minScale", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int MinScale { get; set; }

    [ArcGisVersion("10.5")]
    [DefaultValue(0)]
    [JsonProperty("maxScale", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int MaxScale { get; set; }

    /// <summary>
    /// Has no JsonProperty attribute, so it is read from "type" through case-insensitive name
    /// matching and written as "Type".
    /// </summary>
    [ArcGisVersion("10.5")]
    public LayerType Type { get; set; }

    [ArcGisVersion("10.5")]
    [JsonProperty("geometryType")]
    [JsonConverter(typeof(GeometryTypeConverter))]
    public GeometryType GeometryType { get; set; }

    /// <summary>
    /// Will always equal -1 when request is for a layer instead of a table.
    /// If the requested resource is a sub-layer that itself has sub-layers, those  sub layers’ parentLayerId values will correspond to the layer id of the  requested resource. All other sub-layers will have parentLayerId values equal to  -1.
    /// Not applicable to this driver since GetVagueLayer(s) returns all layers within a layer so this value will always equal -1.
    /// </summary>
    [ArcGisVersion("10.5")]
    [DefaultValue(-1)]
    [JsonProperty("parentLayerId", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
    public int ParentLayerId { get; set; } = -1;

    /// <summary>
    /// IgnoreAndPopulate: an absent key yields true, and a true value is not written.
    /// </summary>
    [ArcGisVersion("10.5")]
    [DefaultValue(true)]
    [JsonProperty("defaultVisibility", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
    public bool DefaultVisibility { get; set; } = true;
  }
}
