using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ObsoleteAttribute")]
    [Obsolete("Use QueryLayerResult instead")]
    public class LayerQueryResponse
    {
        /// <summary>
        /// This will be true when there are more results available to be returned by the service
        /// that were not returned in this response. The results of this query were trimmed
        /// to never exceed the <see cref="MaxRecordCount"/> property of <see cref="IServiceLayer"/>
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty("exceededTransferLimit", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool ExceededTransferLimit { get; set; }

        [JsonProperty("objectIdFieldName")]
        public string ObjectIdFieldName { get; set; }
        
        [JsonProperty("globalIdFieldName")]
        public string GlobalIdFieldName { get; set; }
        
        [JsonProperty("geometryType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public GeometryType GeometryType { get; set; }

        [JsonProperty("spatialReference")]
        public SpatialReference SpatialReference { get; set; }

        [JsonProperty("fields")]
        public Field[] Fields { get; set; }

        [JsonProperty("features")]
        public Feature[] Features { get; set; }
    }
}
