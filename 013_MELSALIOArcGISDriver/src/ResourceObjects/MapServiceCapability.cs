using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// All the operations that can be performed by the service. If a service does not allow any of these operations, the element should return a empty array.
    /// </summary>
    /// <remarks>
    /// Values are: Map, Query, Data (data is required to access the CSVs)
    /// </remarks>
    public class MapServiceCapability : ArcGisConstant
    {
        /// <summary>
        /// The string is the exact capability name. The statics cover Map, Query and Data, and the
        /// public constructor allows other names.
        /// </summary>
        public MapServiceCapability(string name) : base(name) { }

        public static MapServiceCapability Map { get; } = new MapServiceCapability("Map");

        public static MapServiceCapability Query { get; } = new MapServiceCapability("Query");

        public static MapServiceCapability Data { get; } = new MapServiceCapability("Data");
    }
}
