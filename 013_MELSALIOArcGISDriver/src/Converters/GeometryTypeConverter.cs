/*
 * Converts GeometryType enum values to JSON strings taken from each member's EnumMember attribute.
 * Reading hands the raw token value to TypeCoercion, passing GeometryType.Null.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Utilities;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public sealed class GeometryTypeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Looks up the enum field named by the value, then reads its EnumMember attribute;
            // every member written needs that attribute, whose Value is the emitted text.
            var memberInfo = value.GetType().GetField(value.ToString());
            var attr = memberInfo.GetCustomAttribute<EnumMemberAttribute>(true);

            var outputValue = attr.Value;

            writer.WriteValue(outputValue);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return TypeCoercion.CoerseTo(reader.Value, GeometryType.Null);
        }

        public override bool CanConvert(Type objectType) => typeof(GeometryType).IsAssignableFrom(objectType);

        private static string GetTypeName(Type type) => type?.GetTypeInfo().Name ?? "{null}";
    }
}
