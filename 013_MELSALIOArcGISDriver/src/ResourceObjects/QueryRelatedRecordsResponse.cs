/*
 * Result of a related-records query: a shared geometry type, spatial reference and field list,
 * plus groups pairing each parent object ID with its related features.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    ///     Represents the result of an Query Related Records Request.
    /// </summary>
    public class QueryRelatedRecordsResponse
    {
        /// <summary>
        /// StringEnumConverter maps the geometryType text to the GeometryType member of the same
        /// name.
        /// </summary>
        [JsonProperty("geometryType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeometryType GeometryType { get; set; }

        [JsonProperty("spatialReference")]
        public SpatialReference SpatialReference { get; set; }

        [JsonProperty("fields")]
        public Field[] Fields { get; set; }

        [JsonProperty("relatedRecordGroups")]
        public RelatedRecordGroup[] RelatedRecordGroups { get; set; }
    }
}
