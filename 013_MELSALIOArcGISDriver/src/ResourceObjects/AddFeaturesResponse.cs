using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// <para>addResults provides a summary of the features that were successfully added given in the same order as the input array of features (the left hand of the preceding example).</para>
  /// <para>objectId and globalId are the feature IDs of the new features (same as attributes OBJECTID and GlobalID that are part of the attribute values of the added features). success is a Boolean indicating the successful or unsuccessful operation.</para>
  /// </summary>
  public class AddFeaturesResponse
  {
    /// <summary>
    /// Check with EnsureSuccess, which throws on the first entry whose Success is false.
    /// </summary>
    [JsonProperty("addResults")]
    public EditResult[] AddResults { get; set; }
  }
}
