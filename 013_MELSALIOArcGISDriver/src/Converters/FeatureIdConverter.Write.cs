using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Shared.Converters;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public partial class FeatureIdConverter
    {
        /// <summary>
        /// Writes an object id as a JSON integer and a global id as ArcGIS text ("{UPPER}").
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            ((FeatureId)value).Match(
                objectId => writer.WriteValue(objectId),
                globalId => new ArcGisGuidConverter().WriteJson(writer, globalId, serializer));
        }
    }
}
