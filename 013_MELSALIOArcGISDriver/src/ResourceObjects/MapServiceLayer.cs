using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// The MapServiceLayer resource represents a single layer or table in the map service. The layer
    /// or table resource can be accessed directly using the URL structure: 
    /// http://&lt;host&gt;:&lt;port&gt;/&lt;instance&gt;/arcgis/rest/services/&lt;serviceName&gt;/MapServer/&lt;layer_id&gt;
    /// </summary>
    [DebuggerDisplay("ID = {Id}, Name = {Name}")]
    public class MapServiceLayer : IServiceLayerIdentifier, ILayerSchema
    {
        /// <summary>
        /// Create an instance of a map service layer, which is an empty relationships list
        /// </summary>
        public MapServiceLayer()
        {
            // Relationships starts as an empty array so a layer built in code, or read from JSON
            // with no "relationships" key, can be looped over without a null check, and is written
            // back as an empty array rather than null. When the key is present, Json.NET replaces
            // this array with the one it reads, and an explicit JSON null sets the property to
            // null. Fields, SubLayers, Indexes and SubTypes get no such default and stay null when
            // their keys are absent.
            Relationships = new Relationship[0];
        }
        /// <summary>
        /// Esri Server software version. Applicable to server 10 and higher
        /// </summary>
        [JsonProperty("currentVersion", Order = -99)]
        public double CurrentVersion { get; set; }
        
        /// <summary>
        /// Unique layer ID
        /// </summary>
        [JsonProperty("id", Order = -98)]
        public int Id { get; set; }
        
        /// <summary>
        /// Layer name
        /// </summary>
        [JsonProperty("name", Order = -97)]
        public string Name { get; set; }
        
        /// <summary>
        /// Type of the layer or table. Applicable to server 10.1 and later. Table is returned if it is a standalone table. 
        /// </summary>
        [JsonProperty("type", Order = -96)]
        public LayerType Type { get; protected set; }
        
        /// <summary>
        /// Layer description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
        
        /// <summary>
        /// Layer geometry type. Applicable to layers only
        /// </summary>
        [JsonProperty("geometryType")]
        [JsonConverter(typeof(GeometryTypeConverter))]
        public GeometryType GeometryType { get; set; }
        
        /// <summary>
        /// Copyright information for the layer
        /// </summary>
        [JsonProperty("copyrightText")]
        public string CopyrightText { get; set; }
        
        /// <summary>
        /// Top level layer ID if this is a sublayer. Applicable to server 10 and higher
        /// </summary>
        [JsonProperty("parentLayer")]
        public ServiceLayerId ParentLayer { get; set; }
        
        /// <summary>
        /// List of sublayers if current layer is a group layer. Applicable to the map service layer
        /// </summary>
        [JsonProperty("subLayers")]
        public ServiceLayerId[] SubLayers { get; set; }

        /// <summary>
        /// Minimum scale (largest value) for which this layer is visible. Default to 0. Applicable to layers only.
        /// </summary>
        [JsonProperty("minScale")]
        public int MinScale { get; set; }
        
        /// <summary>
        /// Maximum scale (smallest value) for which this layer is visible. Default to 0. Applicable to layers only.
        /// </summary>
        [JsonProperty("maxScale")]
        public int MaxScale { get; set; }
        
        /// <summary>
        /// Drawing information for the layer. Applicable to layers only.
        /// </summary>
        [JsonProperty("drawingInfo")]
        public JObject DrawingInfo { get; set; }

        /// <summary>
        /// If true, the layer is on by default. Default is false. Applicable to layers only.
        /// </summary>
        [JsonProperty("defaultVisibility")]
        public bool DefaultVisibility { get; set; }
        
        /// <summary>
        /// Extent of the layer. Applicable to layers only
        /// </summary>
        [JsonProperty("extent")]
        public Envelope Extent { get; set; }
        
        /// <summary>
        /// Indicate if layer has attachments or not. Default is false. Applicable to Layers only
        /// </summary>
        [JsonProperty("hasAttachments")]
        public bool HasAttachments { get; set; }
        
        /// <summary>
        /// It is an HTML popup type for point, line and polygon points, indicating whether or not to show HTML in attribute field values. The default value is null. Example options are None, RichText, and TextOnly. Applicable to Layers only
        /// </summary>
        [JsonProperty("htmlPopupType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public HtmlPopupType HtmlPopupType { get; set; }
        
        /// <summary>
        /// Display Name field for this featurelayer. This is the field name of a display field (always a string or text field type in the attribute table) that is used to identify this layer among others in a human readable way such as in the table of contents in a Web application or in a Search widget drop down menu. The displayField is not necessarily the primary display or label field in this layer, but rather a field with explicit description(s) that the author or creator of the layer intends to be used in such a manner. For example, for a city layer the city name attribute field could be a good displayField; while the city population attribute field would not be a good displayField, although it might be a good labeling field. Note that if the service creator does not explicitly specify this property as part of the layer, the first text type field from the layer is sent down in the REST service.
        /// </summary>
        [JsonProperty("displayField")]
        public string DisplayField { get; set; }

        /// <summary>
        /// Name of the field holding the type ID for this table; otherwise, Null if not present. Note that this property may or may not be present even if there are subtypes defined for this layer, and may or may not correspond to the layer's subtype field (if applicable). Applicable to layers or tables at 10 and up. See Types for Table for additional information on this field.
        /// </summary>
        [JsonProperty("typeIdField")]
        public string TypeIdField { get; set; }

        /// <summary>
        /// List of serialized <see cref="T:SE.ArcGIS.Driver.ResourceObjects.Field"/> objects describing layer columns. Applicable to layers/standalone tables only.
        /// </summary>
        [JsonProperty("fields")]
        public Field[] Fields { get; set; }
        
        /// <summary>
        /// An array of supported relationships. This will return an empty array if there are no relationships (RelationshipTypes). Applicable to server 10 and higher
        /// </summary>
        [JsonProperty("relationships")]
        public Relationship[] Relationships { get; set; }
        
        /// <summary>
        /// If true, indicates that we can perform operations that modify the service layer. This operation will update the feature service layer schema. Applicable to server 10 and higher
        /// </summary>
        [JsonProperty("canModifyLayer")]
        public bool CanModifyLayer { get; set; }

        /// <summary>
        /// If true, the layer symbols can scale when the map is zoomed in or out. Default is false. Applicable to layers only. 
        /// </summary>

        [JsonProperty("canScaleSymbols")]
        public bool CanScaleSymbols { get; set; }

        /// <summary>
        /// If true, the layer has dynamic labels based on label classes. Default is false. Available only for layers.
        /// </summary>
        [JsonProperty("hasLabels")]
        public bool HasLabels { get; set; }

        /// <summary>
        /// List of the operations supported by the layer. Available only for layer resources and applicable to server 10.3.1 and higher
        /// </summary>
        [JsonProperty("capabilities")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<MapServiceCapability> Capabilities { get; set; }

        /// <summary>
        /// Maximum number of records returned in a query. This applies to layers only. Applicable to server 10.1 and later.
        /// </summary>
        [JsonProperty("maxRecordCount")]
        public int MaxRecordCount { get; set; }

        /// <summary>
        /// If true, indicates that the layer supports statistics in query operations on layer or table resources.
        /// </summary>
        [JsonProperty("supportsStatistics")]
        public bool SupportsStatistics { get; set; }
        
        /// <summary>
        /// If true, indicates that the layer supports advanced queries including: orderByFields, outStatistics, returnDistinctValues, and resultOffset. Indicates if the layer supports advanced query functionality as defined in the returnQueryGeometry property of the layer or table resource. Advanced queries include quantization, sqlFormat, orderByFields, aggregate functions, and quantization. Please see the Query operation on the layer or table resource for more information on using the properties for each capability. Applicable to server 10.2 and later
        /// </summary>
        [JsonProperty("supportsAdvancedQueries")]
        public bool SupportsAdvancedQueries { get; set; }

        /// <summary>
        /// The formats in which query results can be returned from the server.
        /// </summary>
        [JsonProperty("supportedQueryFormats")]
        [JsonConverter(typeof(ArcGisCsvStringConverter))]
        public IReadOnlyList<QueryFormat> SupportedQueryFormats { get; set; }

        /// <summary>
        /// Indicates if the layer is data versioned or not. Default is False. Applicable to Layer Resource or Standalone Table Resource only.
        /// </summary>
        [JsonProperty("isDataVersioned")]
        public bool IsDataVersioned { get; set; }

        /// <summary>
        /// Returns Own, All, OthersUseGroupPrivileges, OthersEditGroupPrivileges or  Null depending on the permissions or ownership mode set. Applicable to layer or standalone table resource if Ownership Based Access Control of Features is enabled.
        /// </summary>
        [JsonProperty("ownershipBasedAccessControlForFeatures", NullValueHandling = NullValueHandling.Include)]
        public OwnershipBasedAccessControl OwnershipBasedAccessControlForFeatures { get; set; }

        /// <summary>
        /// Indicates whether all query operations honor standard query parameters. Standard query parameters are included in the capability description of a service. Applicable to server 10.3.1 and later. Applicable to layer resources types.
        /// </summary>
        [JsonProperty("useStandardizedQueries")]
        public bool UseStandardizedQueries { get; set; }

        /// <summary>
        /// An object containing various properties pertaining to aggregations, percentiles and other additional operations that the layer supports. Applies to server 10.3 and later.
        /// </summary>
        [JsonProperty("advancedQueryCapabilities")] 
        public AdvancedQueryCapabilities AdvancedQueryCapabilities { get; set; }
        
        /// <summary>
        /// If true, this layer has M-values. An M-value is a float value associated with each vertex in a Polyline or Polygon shape. This can be used to linearly reference points along the Polyline or Polygon shape.
        /// </summary>
        [JsonProperty("hasM")]
        public bool HasM { get; set; }

        /// <summary>
        /// If true, this layer has Z-values. An z-value is the upward vertical value in a coordinate system; a particular form of 3D coordinates.
        /// </summary>
        [JsonProperty("hasZ")]
        public bool HasZ { get; set; }

        /// <summary>
        /// Index specifications (if any defined). Applicable to server 10.3.1 and later.
        /// </summary>
        [JsonProperty("indexes")]
        public Index[] Indexes { get; set; }
        
        /// <summary>
        /// List of supported sub-type objects (if any defined). Applicable to Map Service Layer or Standalone Table Resource only.
        /// </summary>
        [JsonProperty("types")]
        public SubType[] SubTypes { get; set; }
    }
}
