using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.MapService
{
    /// <seealso cref="MELSALIO.ArcGIS.Driver.Request" />
    public class QueryLayerRequest : Request
    {
        /// <summary>
        /// Used to form a WHERE clause for the query filter. Any legitimate SQL where clause operating on one or more field values is permissible. Georgraphic set references are not permitted in the where clause as a mechanism to subset the data to be returned. See Structured query syntax for examples. See Query examples for additional help on how to use the where parameter to query the data in a layer or table resource.
        /// </summary>
        public void Where(string @where)
        {
            Parameters.Set("where", value: @where);
        }

        /// <summary>
        /// Selects features to include in the resultant output by their object Id field values.
        /// </summary>
        public void ObjectIds(params int[] objectIds)
        {
            // Ids are joined with commas; an empty array sends an empty value.
            Parameters.Set("objectIds", string.Join(",", objectIds));
        }

        /// <summary>
        /// The list of fields to be included in the returned resultset.
        /// This is a comma-delimited list of field names. If you specify the shape field in the list of returned fields, it is ignored. For non-spatial tables, omits output fields; for spatial tables, use returnGeometry=false to omit the shape field.
        /// </summary>
        public void OutFields(params string[] fields)
        {
            // Names are joined with commas; passing "*" asks for every field.
            Parameters.Set("outFields", value: string.Join(",", fields));
        }

        /// <summary>
        /// The list of all fields to be included in the returned resultset.
        /// </summary>
        public void AllOutFields()
        {
            OutFields("*");
        }

        /// <summary>
        /// Sent the geometry to be used as the spatial filter for the query.
        /// </summary>
        public void Geometry(JToken geometry)
        {
            // Both overloads write the same key, so the last call wins.
            Parameters.Set("geometry", geometry);
        }


        /// <summary>
        /// Sets the geometry to be used as the spatial filter for the query.
        /// </summary>
        public void Geometry(Geometry geometry)
        {
            Parameters.Set("geometry", geometry);
        }

        /// <summary>
        /// Sets the type of geometry specified by the geometry parameter.
        /// </summary>
        public void GeometryType(GeometryType geometryType)
        {
            Parameters.Set("geometryType", geometryType);
        }

        /// <summary>
        /// Spatial relationship to be applied to the input geometry while performing the query.
        /// </summary>
        public void SpatialRelationship(SpatialRelationship spatialRelationship)
        {
            Parameters.Set("spatialRel", value: spatialRelationship);
        }

        /// <summary>
        /// Wellknown id (WKID) of the SpatialReference for the geometry to be used as the spatial filter for the query.
        /// </summary>
        /// <param name="spatialReference"></param>
        public void InSpatialReference(SpatialReference spatialReference)
        {
            // The server reads outSR as inSR when outSR is not set.
            Parameters.Set("inSR", value: spatialReference);
        }

        /// <summary>
        /// Wellknown id (WKID) of the spatial reference for the geometry values or feature output geometry.
        /// If outSR is not specified, the output geometry will be represented in the same spatial
        /// reference as inSR. The output is transformed using the most accurate transformation available.
        /// </summary>
        /// <param name="spatialReference"></param>
        public void OutSpatialReference(SpatialReference spatialReference)
        {
            Parameters.Set("outSR", value: spatialReference);
        }

        /// <summary>
        /// If set to true, the geometry is returned with the features. If set to false, the geometry is not
        /// returned in the response. The default is true.
        /// </summary>
        public void ReturnGeometry(bool value)
        {
            Parameters.Set("returnGeometry", value: value);
        }

        /// <summary>
        /// An integer that represents the number of records to skip in the resultset.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        public void ResultOffset(int value)
        {
            Parameters.Set("resultOffset", value: value);
        }

        /// <summary>
        /// An integer that represents the number of records that will be in resultset.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int")]
        public void ResultRecordCount(int value)
        {
            Parameters.Set("resultRecordCount", value: value);
        }
    }
}
