using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Converters;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    /// <summary>
    /// A named ArcGIS text value (capability, format, layer type...); sent and read as its Name.
    /// </summary>
    [JsonConverter(typeof(ArcGisConstantConverter))]
    public abstract class ArcGisConstant
    {
        protected ArcGisConstant(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
