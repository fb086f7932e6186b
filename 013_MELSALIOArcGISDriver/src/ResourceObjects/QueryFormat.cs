/*
 * Named query output formats JSON, AMF and geoJSON as static instances; the strings keep their
 * exact casing, including the lowercase g.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    public class QueryFormat : ArcGisConstant
    {
        public static QueryFormat Json { get; } = new QueryFormat("JSON");

        public static QueryFormat Amf { get; } = new QueryFormat("AMF");

        public static QueryFormat GeoJson { get; } = new QueryFormat("geoJSON");

        public QueryFormat(string name) : base(name)
        {
        }
    }
}
