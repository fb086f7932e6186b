/*
 * Describes a map service as read from JSON: its version, names, layers and tables, spatial
 * reference, tiling, extents, units, limits and capability lists. Json.NET fills it through the
 * public setters after the constructor runs, so the constructor's values act as fallbacks for keys
 * the response leaves out. Nested objects marked to ignore nulls stay null when absent and are
 * left out when the object is written back.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System.Collections.Generic;
    using Converters;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class MapServiceInfo
    {
        public MapServiceInfo()
        {
            Description = string.Empty;
            CopyrightText = string.Empty;
            Units = MapUnit.Unknown;
            ServiceDescription = string.Empty;
        }

        [JsonProperty("currentVersion")]
        public double CurrentVersion { get; set; }

        [JsonProperty("serviceDescription")]
        public string ServiceDescription { get; set; }

        [JsonProperty("mapName")]
        public string MapName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("copyrightText")]
        public string CopyrightText { get; set; }

        [JsonProperty("supportsDynamicLayers")]
        public bool SupportsDynamicLayers { get; set; }

        /// <summary>
        /// A null layer list is skipped on read and omitted on write, so a service without layers
        /// yields a null array, not an empty one.
        /// </summary>
        [JsonProperty("layers", NullValueHandling = NullValueHandling.Ignore)]
        public MapServiceLayerSummary[] Layers { get; set; }

        [JsonProperty("tables", NullValueHandling = NullValueHandling.Ignore)]
        public MapServiceTableSummary[] Tables { get; set; }

        [JsonProperty("spatialReference", NullValueHandling = NullValueHandling.Ignore)]
        public SpatialReference SpatialReference { get; set; }

        [JsonProperty("singleFusedMapCache")]
        public bool SingleFusedMapCache { get; set; }

        [JsonProperty("tileInfo", NullValueHandling = NullValueHandling.Ignore)]
        public TileInfo TileInfo { get; set; }

        [JsonProperty("initialExtent", NullValueHandling = NullValueHandling.Ignore)]
        public Envelope InitialExtent { get; set; }

        [JsonProperty("fullExtent", NullValueHandling = NullValueHandling.Ignore)]
        public Envelope FullExtent { get; set; }

        /// <summary>
        /// StringEnumConverter writes the unit as its enum member name and accepts that name when
        /// reading.
        /// </summary>
        [JsonProperty("units")]
        [JsonConverter(typeof(StringEnumConverter))]
        public MapUnit Units { get; set; }

        /// <summary>
        /// Converted with ArcGisCsvStringConverter rather than the default list handling;
        /// Capabilities, SupportedQueryFormats and SupportedExtensions use the same converter.
        /// </summary>
        [JsonProperty("supportedImageFormatTypes")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<ImageFormat> SupportedImageFormatTypes { get; set; }

        [JsonProperty("documentInfo", NullValueHandling = NullValueHandling.Ignore)]
        public DocumentInfo DocumentInfo { get; set; }

        [JsonProperty("capabilities")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<MapServiceCapability> Capabilities { get; set; }

        [JsonProperty("supportedQueryFormats")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<QueryFormat> SupportedQueryFormats { get; set; }

        [JsonProperty("maxRecordCount")]
        public int MaxRecordCount { get; set; }

        [JsonProperty("maxImageHeight")]
        public int MaxImageHeight { get; set; }

        [JsonProperty("maxImageWidth")]
        public int MaxImageWidth { get; set; }

        /// <summary>
        /// MinScale and MaxScale are plain ints, so a missing key reads as 0.
        /// </summary>
        [JsonProperty("minScale")]
        public int MinScale { get; set; }

        [JsonProperty("maxScale")]
        public int MaxScale { get; set; }

        /// <summary>
        /// Has no null handling, so a null TileServers is written out as an explicit null.
        /// </summary>
        [JsonProperty("tileServers")]
        public string[] TileServers { get; set; }

        [JsonProperty("exportTilesAllowed")]
        public bool ExportTilesAllowed { get; set; }

        [JsonProperty("maxExportTilesCount")]
        public int MaxExportTilesCount { get; set; }

        [JsonProperty("supportedExtensions")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<ServerExtensionType> SupportedExtensions { get; set; }
    }
}
