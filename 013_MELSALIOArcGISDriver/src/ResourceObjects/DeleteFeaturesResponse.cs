using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  /// <summary>
  /// <para>deleteResults provides a summary of the features that were successfully deleted. In the preceding example, an array of feature IDs is passed (passed in as query parameters) and the result is an array of object IDs for the three deleted features.</para>
  /// <para>The objectId and globalId parameters are the feature IDs of the deleted features and success is a Boolean indicating the successful or unsuccessful operation.</para>
  /// </summary>
  public class DeleteFeaturesResponse
  {
    /// <summary>
    /// Stays null when the response has no deleteResults key.
    /// </summary>
    [JsonProperty("deleteResults")]
    public EditResult[] DeleteResults { get; set; }

    /// <summary>
    /// A top-level flag read independently of DeleteResults; a missing value reads as false.
    /// </summary>
    [JsonProperty("success")]
    public bool Success { get; set; }
  }
}
