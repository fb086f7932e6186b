using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// Represents a transformation method used when projecting map data from an <see cref="ISpatialReference"/> to another reference
    /// </summary>
    public class GeodataTransform
    {
        /// <summary>
        /// The most accurate transformation as defined by Esri
        /// </summary>
        [JsonProperty("geodataTransform")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeodataTransformType Transform { get; set; }

        /// <summary>
        /// The parameters of the transformation definition.
        /// </summary>
        [JsonProperty("geodataTransformArguments")]
        public GeodataTransformArguments Arguments { get; set; }
    }
}
