/*
 * Named query options none, useFilter and all as static instances, each passing its camel-case
 * string to the ArcGisConstant base.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    public class QueryOption : ArcGisConstant
    {
        public static QueryOption None { get; } = new QueryOption("none");
        public static QueryOption UseFilter { get; } = new QueryOption("useFilter");
        public static QueryOption All { get; } = new QueryOption("all");

        public QueryOption(string name) : base(name)
        {
        }
    }
}
