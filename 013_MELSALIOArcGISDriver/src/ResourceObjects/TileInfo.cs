namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Geometries;
    using Newtonsoft.Json;

    public class TileInfo
    {
        /// <summary>
        ///     Gets the height of a tile in pixels.
        /// </summary>
        [JsonProperty("rows")]
        public int Rows { get; set; }

        /// <summary>
        ///     Gets the width of a tile in pixels.
        /// </summary>
        [JsonProperty("cols")]
        public int Cols { get; set; }

        /// <summary>
        ///     Gets the dots per inch setting of the cached data.
        /// </summary>
        [JsonProperty("dpi")]
        public int Dpi { get; set; }

        /// <summary>
        /// No converter here, unlike the image format list in MapServiceInfo, so Json.NET's default
        /// handling for ImageFormat applies.
        /// </summary>
        [JsonProperty("format")]
        public ImageFormat Format { get; set; }

        [JsonProperty("compressionQuality")]
        public int CompressionQuality { get; set; }

        /// <summary>
        /// Null when the response has no origin.
        /// </summary>
        [JsonProperty("origin")]
        public Point2D Origin { get; set; }

        [JsonProperty("spatialReference", NullValueHandling = NullValueHandling.Ignore)]
        public SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// Null when absent; left out on write when null.
        /// </summary>
        [JsonProperty("lods", NullValueHandling = NullValueHandling.Ignore)]
        public LevelOfDetail[] Lods { get; set; }
    }
}
