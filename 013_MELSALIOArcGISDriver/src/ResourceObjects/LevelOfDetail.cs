using MELSALIO.ArcGIS.Driver.Converters;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// Level, resolution, and scale for each level of detail level in the tiling scheme. Information about what levels (LODs) are in this map service. Tiled map services created in ArcGIS Server 10 or higher support a much greater range of LODs to accommodate viewing the map from scales as small as 1:1.
    /// </summary>
    public class LevelOfDetail
    {
        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("resolution")]
        public double Resolution { get; set; }

        /// <summary>
        /// Stored as the scale denominator in an int, so a 1:24000 level holds 24000.
        /// </summary>
        [JsonProperty("scale")]
        public int Scale { get; set; }
    }
}
