using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// The Feature Resource represents a single feature in a map or feature service layer
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Create an instance of a feature, with null <see cref="Geometry"/>
        /// and empty attribute dictionary that ignores case in 
        /// <see cref="Attributes"/>
        /// </summary>
        public Feature()
        {
            // OrdinalIgnoreCase makes attribute lookups ignore case, so "OBJECTID" and "ObjectId"
            // reach the same entry. Json.NET fills this existing dictionary when it deserializes,
            // so the comparer survives reading. Assigning a new dictionary through the Attributes
            // setter drops this comparer unless the new dictionary was built with one.
            Attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A JSON Geometry Object. Keys of a Geometry Object will vary depending on geometry type. The JSON geometry for a ESRI abstract Geometry is <see cref="T:Newtonsoft.Json.Linq.JToken"/> converted to <see cref="T:SE.ArcGIS.Driver.ResourceObjects.Geometry"/>. May be null
        /// </summary>
        [JsonProperty("geometry", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Geometry { get; set; }
        
        /// <summary>
        /// The <see cref="T:System.Collections.Generic.IDictionary`2"/> values of all field attributes for this feature. Keys are not case-sensitive.
        /// </summary>
        [JsonProperty("attributes")]
        public IDictionary<string,object> Attributes { get; set; }
        
        /// <summary>
        /// This property is returned if the <see cref="IFeatureServerResource"/> operation is performed on an area or line layer.
        /// </summary>
        [JsonProperty("centroid", NullValueHandling = NullValueHandling.Ignore)]
        public JObject Centroid { get; set; }
        
        /// <summary>
        /// Aliases of the fields in the dataset.
        /// </summary>
        /// <remarks>
        /// This may not be present in all serialized results
        /// as if there is no alias the results are not
        /// populated. The <see cref="T:System.Collections.Generic.IDictionary`2"/>
        /// keys are NOT case-sensitive.
        /// </remarks>
        [JsonIgnore]
        public IDictionary<string, string> FieldAliases { get; set; }
    }
}
