/*
 * Groups the adds, updates, deletes and attachment edits for one layer, identified by id, into a
 * single JSON object.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class LayerEditSet
    {
        [JsonProperty("id")]
        public int LayerId { get; set; }

        /// <summary>
        /// Each null array here is omitted from the JSON rather than written as null.
        /// </summary>
        [JsonProperty("adds", NullValueHandling = NullValueHandling.Ignore)]
        public Feature[] Adds { get; set; }

        [JsonProperty("updates", NullValueHandling = NullValueHandling.Ignore)]
        public Feature[] Updates { get; set; }

        /// <summary>
        /// Each entry may be an ObjectId or a GlobalId. FeatureIdConverter decides their JSON form.
        /// </summary>
        [JsonProperty("deletes", NullValueHandling = NullValueHandling.Ignore)]
        public FeatureId[] Deletes { get; set; }

        [JsonProperty("attachments", NullValueHandling = NullValueHandling.Ignore)]
        public AttachmentEditSet Attachments { get; set; }
    }
}
