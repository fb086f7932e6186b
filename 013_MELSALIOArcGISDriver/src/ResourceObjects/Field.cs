/*
 * One field of a layer or table, as ArcGIS JSON describes it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// A field of a layer or table.
    /// </summary>
    public class Field
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Read and written as the member's EnumMember text, so String travels as
        /// esriFieldTypeString.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public FieldType Type { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("domain")]
        public Domain Domain { get; set; }
    }
}
