using System.Collections.Generic;
using MELSALIO.ArcGIS.Driver.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// Basic service metadata, spatial reference, extent, units and a summary of all layers and tables in the map service.
    /// This operation takes a standard Web Service Request, i.e. there are no service-specific parameters.
    /// </summary>
    public class FeatureServiceInfo
    {
        public FeatureServiceInfo()
        {
            // Empty strings let callers use these text values without a null check when the server
            // omits them. On write they are sent as "" rather than null.
            Description = string.Empty;
            CopyrightText = string.Empty;
            // Units starts as Unknown for responses with no "units" key. StringEnumConverter reads
            // and writes the value by member name, so a server string that matches no MapUnit
            // member makes deserialization throw.
            Units = MapUnit.Unknown;
            ServiceDescription = string.Empty;
        }

        /// <summary>
        /// The <see href="http://server.arcgis.com/en/server/latest/administer/windows/about-arcgis-server-versions-and-the-rest-api.htm">
        /// version</see> of ArcGIS Server in which the service was authored, formatted as v.m as of ArcGIS Server 9.3.1. For example, an
        /// ArcGIS Server 10.0 service will have a currentVersion of 10.
        /// </summary>
        [JsonProperty("currentVersion")]
        public double CurrentVersion { get; set; }

        /// <summary>
        /// A user-friendly description of the service that was authored when the service was published.
        /// Rich Text markup will be included if the service was authored with a rich text description.
        /// </summary>
        [JsonProperty("serviceDescription")]
        public string ServiceDescription { get; set; }

        /// <summary>
        /// Indicates whether the feature service supports versioning. (Introduced at 10.1) requires the database to be versioned
        /// </summary>
        [JsonProperty("hasVersionedData")]
        public bool HasVersionedData { get; set; }

        /// <summary>
        /// Indicates whether the feature service supports disconnected editing. Mobile data sync can also be used instead.
        /// (introduced at Server 10) Though this may be available to a feature service, it does not mean it is enabled, it can
        /// be for some other reason, so always use the <see cref="SyncEnabled"/> flag
        /// </summary>
        [JsonProperty("supportsDisconnectedEditing")]
        public bool SupportsDisconnectedEditing { get; set; }

        /// <summary>
        /// When true, the feature service layer and feature collection support the <see cref="ServiceLayerOperation.Synchronize"/>" operation. Introduced as "<see cref="supportsMobileDataEditing"/>" until correct 
        /// to use the current synonymous name instead. This is the actual indicator of disconnected editing enabled
        /// </summary>
        [JsonProperty("syncEnabled")]
        public bool SyncEnabled { get; set; }

        /// <summary>
        /// A simple comma separated list of supported operations that can be performed using the Synchronize operation. Valid values are Create, Update, Delete, Query, Uploads, Editable, and Sync. May be null
        /// </summary>
        [JsonProperty("syncCapabilities", NullValueHandling = NullValueHandling.Ignore)]
        public SyncCapabilities SyncCapabilities { get; set; }

        /// <summary>
        /// The formats in which query results can be returned from the server.
        /// </summary>
        [JsonProperty("supportedQueryFormats")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<QueryFormat> SupportedQueryFormats { get; set; }

        /// <summary>
        /// Maximum number of records returned in a query. This applies to layers only. Applicable to server 10.1 and later.
        /// </summary>
        [JsonProperty("maxRecordCount")]
        public int MaxRecordCount { get; set; }

        /// <summary>
        /// The list of operations that can be performed by the service. If a service does not allow any of these operations, the element should return a empty array. The allowed values are: Create, Query, Update, Delete, Uploads, Editing, and Sync
        /// </summary>
        [JsonProperty("capabilities")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<FeatureServiceCapability> Capabilities { get; set; }

        /// <summary>
        /// Map Service description. (May be null?)
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Map copyright information.
        /// </summary>
        [JsonProperty("copyrightText")]
        public string CopyrightText { get; set; }

        /// <summary>
        /// The <see cref="T:SE.ArcGIS.Driver.ResourceObjects.SpatialReference"/> of the map service includes its well-known ID (WKID) if applicable and its Well-Known text (WKText). For more information about the Well-Known text standard, please see the Spatial References appendix.
        /// </summary>
        [JsonProperty("spatialReference", NullValueHandling = NullValueHandling.Ignore)]
        public SpatialReference SpatialReference { get; set; }

        /// <summary>
        /// The initial map extent if specified in the <see cref="T:SE.ArcGIS.Driver.ResourceObjects.MapService"/> otherwise, the full extent of the <see cref="T:SE.ArcGIS.Driver.ResourceObjects.MapService">map service</see>.
        /// </summary>
        [JsonProperty("initialExtent", NullValueHandling = NullValueHandling.Ignore)]
        public Envelope InitialExtent { get; set; }

        /// <summary>
        /// The full map extent if specified in the service; otherwise, the full extent of all raster and vector layers contained in the map service. May be null?
        /// </summary>
        [JsonProperty("fullExtent", NullValueHandling = NullValueHandling.Ignore)]
        public Envelope FullExtent { get; set; }

        /// <summary>
        /// The allowGeometryUpdates property reports true if geometry updates are allowed on the feature service; otherwise it returns false.This capability is primarily associated with Oriented Imagery feature services where footprints can be re-computed using updated camera information or exterior orientation (EO) values.
        /// </summary>
        [JsonProperty("allowGeometryUpdates")]
        public bool AllowGeometryUpdates { get; set; }

        /// <summary>
        /// If true, the feature service supports feature referral using globalIDs. Features can be referred using their globalIds. See Apply Edits (Feature Service/Layer) for more information on the referredGlobalId parameter.
        /// </summary>
        [JsonProperty("supportsApplyEditsWithGlobalIds")]
        public bool SupportsApplyEditsWithGlobalIds { get; set; }

        /// <summary>
        /// 	The distance measurement unit in which the map units are defined.
        /// </summary>
        [JsonProperty("units")]
        [JsonConverter(typeof(StringEnumConverter))]
        public MapUnit Units { get; set; }

        /// <summary>
        /// If non null, includes some additional information about the service such as Title, Author, Comments, etc. May be null
        /// </summary>
        [JsonProperty("documentInfo", NullValueHandling = NullValueHandling.Ignore)]
        public DocumentInfo DocumentInfo { get; set; }

        /// <summary>
        /// List of layer summary information objects for all layers in the service (included on the initial service request only). May be null
        /// </summary>
        [JsonProperty("layers", NullValueHandling = NullValueHandling.Ignore)]
        public FeatureServiceLayerSummary[] Layers { get; set; }

        /// <summary>
        /// List of table information for all tables in the service. May be null
        /// </summary>
        [JsonProperty("tables", NullValueHandling = NullValueHandling.Ignore)]
        public FeatureServiceTableSummary[] Tables { get; set; }

        /// <summary>
        /// Reports true if <see href="https://en.wikipedia.org/wiki/Z-value">elevation values</see> are included in geometries; otherwise, it returns false
        /// </summary>
        [JsonProperty("enableZDefaults")]
        public bool EnableZDefaults { get; set; }
    }
}
