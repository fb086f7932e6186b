using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// Represents an ArcGIS JSON object describing the advanced query capabilities of a layer.
  /// </summary>
  /// <remarks>
  /// REFERENCE: http://resources.arcgis.com/en/help/rest/apiref/layer.html
  /// </remarks>
  public class AdvancedQueryCapabilities
  {
    /// <summary>
    /// If true, the layer supports pagination for query operation for large result sets.
    /// </summary>
    [JsonProperty("supportsPagination")]
    public bool SupportsPagination { get; set; }

    /// <summary>
    /// If true, the layer supports query operation using distance and units specified in the distance and units parameters.
    /// </summary>
    [JsonProperty("supportsQueryWithDistance")]
    public bool SupportsQueryWithDistance { get; set; }

    /// <summary>
    /// If true, the layer supports extent of query results.
    /// </summary>
    [JsonProperty("supportsReturningQueryExtent")]
    public bool SupportsReturningQueryExtent { get; set; }

    /// <summary>
    /// If true, the layer supports statistical aggregate functions.
    /// </summary>
    [JsonProperty("supportsStatistics")]
    public bool SupportsStatistics { get; set; }

    /// <summary>
    /// If true, the layer supports order on the field by which the query is sorted.
    /// </summary>
    [JsonProperty("supportsOrderBy")]
    public bool SupportsOrderBy { get; set; }

    /// <summary>
    /// If true, the layer supports the parameter distinct.
    /// </summary>
    [JsonProperty("supportsDistinct")]
    public bool SupportsDistinct { get; set; }
  }
}
