using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  [DebuggerDisplay("ID = {Id}, Name = {Name}")]
  public class FeatureServiceLayer : IServiceLayerIdentifier, ILayerSchema
  {
    /// <summary>
    /// Relationships starts empty so a layer without a relationships key never yields null; an
    /// explicit JSON null still replaces it.
    /// </summary>
    public FeatureServiceLayer()
    {
      Relationships = new Relationship[0];
    }

    /// <summary>
    /// The negative Order values write these four keys ahead of all unordered properties, in this
    /// sequence.
    /// </summary>
    [JsonProperty("currentVersion", Order = -99)]
    public double CurrentVersion { get; set; }

    [JsonProperty("id", Order = -98)]
    public int Id { get; set; }

    [JsonProperty("name", Order = -97)]
    public string Name { get; set; }

    /// <summary>
    /// The JsonProperty attribute lets deserialization use the protected setter, while outside code
    /// cannot change Type.
    /// </summary>
    [JsonProperty("type", Order = -96)]
    public LayerType Type { get; protected set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("copyrightText")]
    public string CopyrightText { get; set; }

    /// <summary>
    /// A missing defaultVisibility reads as false here, while FeatureServiceLayerSummary defaults
    /// it to true.
    /// </summary>
    [JsonProperty("defaultVisibility")]
    public bool DefaultVisibility { get; set; }

    /// <unstable />
    [JsonProperty("editFieldsInfo", NullValueHandling = NullValueHandling.Include)]
    public EditFieldsInfo EditFieldsInfo { get; set; }

    /// <unstable />
    [JsonProperty("ownershipBasedAccessControlForFeatures", NullValueHandling = NullValueHandling.Include)]
    public OwnershipBasedAccessControl OwnershipBasedAccessControlForFeatures { get; set; }

    /// <summary>
    /// SyncCanReturnChanges is a boolean property of the feature service layer that is reported via the Layer Resource.
    /// This property is true when the layer can detect and return changes made to features directly in the server geodatabase.
    /// Enabled by using ArcGIS sync to assign globalIds on the feature layer.
    /// </summary>
    [JsonProperty("syncCanReturnChanges")]
    public bool SyncCanReturnChanges { get; set; }

    [JsonProperty("relationships")]
    public Relationship[] Relationships { get; set; }

    /// <summary>
    /// These flags read as false when the server omits them, so absence cannot be told apart from
    /// an explicit false.
    /// </summary>
    [JsonProperty("isDataVersioned")]
    public bool IsDataVersioned { get; set; }

    [JsonProperty("supportsRollbackOnFailureParameter")]
    public bool SupportsRollbackOnFailureParameter { get; set; }

    /// <unstable />
    [JsonProperty("supportsStatistics")]
    public bool SupportsStatistics { get; set; }

    /// <unstable />
    [JsonProperty("supportsAdvancedQueries")]
    public bool SupportsAdvancedQueries { get; set; }

    /// <unstable />
    [JsonProperty("supportsValidateSQL")]
    public bool SupportsValidateSQL { get; set; }

    /// <unstable />
    [JsonProperty("supportsCalculate")]
    public bool SupportsCalculate { get; set; }

    /// <unstable />
    [JsonProperty("advancedQueryCapabilities")]
    public AdvancedQueryCapabilities AdvancedQueryCapabilities { get; set; }

    /// <summary>
    /// <para>The geometry type of features in the layer.</para>
    /// <para>Values: esriGeometryPoint | esriGeometryMultipoint | esriGeometryPolyline | esriGeometryPolygon.</para>
    /// </summary>
    [JsonProperty("geometryType")]
    [JsonConverter(typeof(GeometryTypeConverter))]
    public GeometryType GeometryType { get; set; }

    /// <summary>
    /// <para>The map service will not draw the data layer if the scale is beyond the min/max scale range. A value of 0 means that the feature service has no scale dependency for the specified extreme. For example, a min/max scale of 0 indicates the layer is visible at all scales.</para>
    /// <para>Corresponds to ILayer::MinimumScale and ILayer::MaximumScale.</para>
    /// <para>MinScale: corresponds to ILayer::MinimumScale</para>
    /// <para>minScale (optional) deprecated at 10.3+.</para>
    /// </summary>
    [JsonProperty("minScale")]
    public int MinScale { get; set; }

    /// <summary>
    /// <para>The map service will not draw the data layer if the scale is beyond the min/max scale range. A value of 0 means that the feature service has no scale dependency for the specified extreme. For example, a min/max scale of 0 indicates the layer is visible at all scales.</para>
    /// <para>Corresponds to ILayer::MinimumScale and ILayer::MaximumScale.</para>
    /// <para>MaxScale: corresponds to ILayer::MaximumScale</para>
    /// <para>maxScale (optional) deprecated at 10.3+.</para>
    /// </summary>
    [JsonProperty("maxScale")]
    public int MaxScale { get; set; }

    /// <summary>
    /// Represents the extent of the layer.
    /// </summary>
    [JsonProperty("extent")]
    public Envelope Extent { get; set; }

    // See: http://resources.arcgis.com/en/help/arcgis-rest-api/#/Renderer_specification/02r3000000n7000000/
    [JsonProperty("drawingInfo")]
    public JObject DrawingInfo { get; set; }

    /// <summary>
    /// Indicates if the layer has M values.
    /// </summary>
    [JsonProperty("hasM")]
    public bool HasM { get; set; }

    /// <summary>
    /// Indicates if the layer has Z values.
    /// </summary>
    [JsonProperty("hasZ")]
    public bool HasZ { get; set; }

    /// <summary>
    /// <para>Indicates if the layer allows updates to geometry.</para>
    /// <para>This property is true if the layer allows update operations to perform geometry updates. It does not pertain to attribute (non-spatial) updates.</para>
    /// </summary>
    [JsonProperty("allowGeometryUpdates")]
    public bool AllowGeometryUpdates { get; set; }

    /// <summary>
    /// <para>Indicates if the layer has attachments. True if the layer has attachments, otherwise false.</para>
    /// <para>AC_HasAttachments: A Boolean that corresponds to IDataset::HasAttachments.</para>
    /// </summary>
    [JsonProperty("hasAttachments")]
    public bool HasAttachments { get; set; }

    /// <summary>
    /// Indicates if the service supports the applyEdits operation using globalIds to assign same IDs to features created on client and server.
    /// </summary>
    [JsonProperty("supportsApplyEditsWithGlobalIds")]
    public bool SupportsApplyEditsWithGlobalIds { get; set; }

    /// <summary>
    /// <para>Indicates the HTML pop-up type for the popupInfo. Values: esriServerHTMLPopupTypeNone| esriServerHTMLPopupTypeAsHTMLText| esriServerHTMLPopupTypeAsURL esriServerHTMLPopupTypeAsHTMLText which specifies that the feature contains text with HTML to be displayed in the portal web map application.</para>
    /// <para>Added at 10.2.1</para>
    /// </summary>
    [JsonProperty("htmlPopupType")]
    [JsonConverter(typeof(StringEnumConverter))]
    public HtmlPopupType HtmlPopupType { get; set; }

    /// <summary>
    /// <para>The name of the Object ID field.</para>
    /// <para>Corresponds to IObjectClass::ObjectIDField.</para>
    /// </summary>
    [JsonProperty("objectIdField")]
    public string ObjectIdField { get; set; }

    /// <summary>
    /// <para>The name of the Global ID field. Returned if the option Return Geodatabase Type is ticked and if the layer is GDB type. Example: GUID.</para>
    /// <para>AC_GlobalIDField: A String that corresponds to IGeoDatabaseRelease::GlobalIDField.</para>
    /// </summary>
    [JsonProperty("globalIdField")]
    public string GlobalIdField { get; set; }

    /// <summary>
    /// Holds a field name; nothing here checks it against Fields.
    /// </summary>
    [JsonProperty("displayField")]
    public string DisplayField { get; set; }

    [JsonProperty("typeIdField")]
    public string TypeIdField { get; set; }

    /// <summary>
    /// <para>The array of field objects which correspond to the columns in the attribute table associated with a feature service layer.</para>
    /// <para>Corresponds to ITable::Fields.</para>
    /// </summary>
    [JsonProperty("fields")]
    public Field[] Fields { get; set; }

    /// <summary>
    /// Stays null when the response has no indexes key; unlike Relationships, it has no empty
    /// default.
    /// </summary>
    [JsonProperty("indexes")]
    public Index[] Indexes { get; set; }

    /// <summary>
    /// The JSON key is "types", so the key must stay even if the property is renamed.
    /// </summary>
    [JsonProperty("types")]
    public SubType[] SubTypes { get; set; }

    [JsonProperty("capabilities")]
    [JsonConverter(typeof(ArcGisCsvStringConverter))]
    public IReadOnlyList<FeatureServiceCapability> Capabilities { get; set; }

    /// <summary>
    /// The maximum records returned by a query (sometimes referred to as feature limit; 100 , 200, 500, 1000, 1500, 1,000,000, etc.).
    /// </summary>
    [JsonProperty("maxRecordCount")]
    public int MaxRecordCount { get; set; }

    /// WARNING: Once modified, ArcGIS advertises that is supports both JSON and PBF but the JSON endpoint will not function.
    /// <summary>
    /// <para>Values: JSON | PBF</para>
    /// <para>Indicates formats which can be requested from the REST API in addition to HTML.</para>
    /// <para>AC_SupportedQueryFormats: String value that corresponds to:</para>
    /// <para>esriAGSRESTQueryOutputFormatJSON = 1</para>
    /// <para>esriAGSRESTQueryOutputFormatPBF = 2</para>
    /// <para>esriAGSRESTQueryOutputFormatGeoJSON = 4</para>
    /// </summary>
    [JsonProperty("supportedQueryFormats")]
    [JsonConverter(typeof(ArcGisCsvStringConverter))]
    public IReadOnlyList<QueryFormat> SupportedQueryFormats { get; set; }

    /// <summary>
    /// <para>Indicates whether to use enterprise geodatabase query syntax in the layer definition. It is true by default.</para>
    /// <para>When true, the layer definition syntax is as follows:</para>
    /// <para>where=<string> such as: where= floorby = \'Jaguar Salma\'</string></para>
    /// <para>defintionExpression=<expression> such as: definitionExpression=Floor6 in (\'Jaguar Kinish\', \'Trader Yax\') And CHAOGLYPH=\'PVHUL\'</expression></para>
    /// <para>AC_UseStandardizedQuery: Boolean that corresponds to IRESTAGSServerFeatureLayerInfo::UseStandardizedQueries.</para>
    /// <para>When false, the syntax for the layer definition is gdb-style and as follows:</para>
    /// <para>where=<string> such as: where=floorby = (\'Jaguar Salma\')</string></para>
    /// <para>definitionExpression=<expression> such as: definitionExpression=Floor6 in (\'Jaguar Kinish\', \'Trader Yax\') Or CHAOGLYPH =\'PVHUL\'</expression></para>
    /// </summary>
    [JsonProperty("useStandardizedQueries")]
    public bool UseStandardizedQueries { get; set; }
  }
}
