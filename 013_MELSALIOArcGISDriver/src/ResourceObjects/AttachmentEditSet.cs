/*
 * Groups attachment adds, updates and deletes for Newtonsoft.Json. Any array left null is left out
 * of the written JSON rather than written as null.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  public class AttachmentEditSet
  {
    [JsonProperty("adds", NullValueHandling = NullValueHandling.Ignore)]
    public AttachmentEdit[] Adds { get; set; }

    [JsonProperty("updates", NullValueHandling = NullValueHandling.Ignore)]
    public AttachmentEdit[] Updates { get; set; }

    [JsonProperty("deletes", NullValueHandling = NullValueHandling.Ignore)]
    public FeatureId[] Deletes { get; set; }
  }
}
