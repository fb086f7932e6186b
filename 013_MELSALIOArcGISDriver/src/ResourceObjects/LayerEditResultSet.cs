/*
 * Extends EditResultSet with the id of the layer and an optional nested result set for
 * attachments.
 */
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class LayerEditResultSet : EditResultSet
    {
        [JsonProperty("id")]
        public int LayerId { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [JsonProperty("attachments", NullValueHandling = NullValueHandling.Ignore)]
        public EditResultSet Attachments { get; set; }
    }
}
