/*
 * Maps ArcGisConstant objects to and from plain JSON strings. Writing emits the constant's Name,
 * and reading builds an instance of the requested type from the string.
 */
using System;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public sealed class ArcGisConstantConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var args = value as ArcGisConstant;
            if (args != null)
            {
                writer.WriteValue(args.Name);
                return;
            }

            // Any non-null value that is not an ArcGisConstant cannot be written.
            throw new JsonSerializationException($"Unable to serialize {value.GetType().Name}");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                    var stringValue = reader.Value as string;
                    // The target type needs a constructor that takes one string, because
                    // reflection passes the read text straight to it.
                    return Activator.CreateInstance(objectType, stringValue);
                default:
                    throw JsonSerializationExceptionFactory.Create(reader, "Unexpected token when reading Regex.");
            }
        }

        /// <summary>
        /// Subtypes of ArcGisConstant match as well.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(ArcGisConstant).IsAssignableFrom(objectType);
    }
}
