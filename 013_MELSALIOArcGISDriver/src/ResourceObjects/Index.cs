/*
 * Holds one index definition for JSON. Each property is bound to its JSON key by attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class Index
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The field list is kept as one string, exactly as the JSON gives it.
        /// </summary>
        [JsonProperty("fields")]
        public string Fields { get; set; }

        [JsonProperty("isAscending")]
        public bool IsAscending { get; set; }

        [JsonProperty("isUnique")]
        public bool IsUnique { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
