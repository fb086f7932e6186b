using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// A base class for an <see href="http://desktop.arcgis.com/en/arcmap/10.3/analyze/arcpy-classes/geometry.htm">ESRI geometry</see>
    /// </summary>
    public abstract class Geometry
    {
        /// <summary>
        /// The well-known, server-defined well-known ID of the 
        /// <see href="http://desktop.arcgis.com/en/arcmap/10.3/guide-books/map-projections/spatial-reference.htm">spatial reference</see>. May be null
        /// </summary>
        /// <remarks>
        /// This is the native SDE_SRID of the layer in the database. You can change the spatial reference on the
        /// server using <see href="http://desktop.arcgis.com/en/arcmap/10.3/tools/data-management-toolbox/project.htm">
        /// Project Coordinates on this layer</see> to get your preferred spatial reference if the current
        /// spatial reference is invalid for your needs (ArcMap 10.2.1/1.1.1 and higher)
        /// </remarks>
        [JsonProperty("spatialReference", NullValueHandling = NullValueHandling.Ignore)]
        public SpatialReference SpatialReference { get; set; }
    }
}
