/*
 * Reads feature ids from JSON: integer tokens become int-based FeatureIds, string tokens are
 * parsed as GUIDs, and null stays null; any other token throws.
 */
using System;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public partial class FeatureIdConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    return null;
                case JsonToken.Integer:
                    var getString = reader.Value.ToString();
                    // The integer goes through its text into int.Parse, so 42 yields
                    // FeatureId.Create(42), while a value past int.MaxValue throws
                    // OverflowException.
                    return string.IsNullOrEmpty(getString) ? null : FeatureId.Create(int.Parse(getString));
                case JsonToken.String:
                    var bytesString = reader.Value.ToString();
                    // Guid.Parse throws FormatException for text that is not a GUID; an empty
                    // string gives null.
                    return string.IsNullOrEmpty(bytesString) ? null : FeatureId.Create(Guid.Parse(bytesString));
                default:
                    throw new JsonSerializationException($"Unexpected token parsing date. Expected String, got {reader.TokenType}.");
            }
        }

        public override bool CanConvert(Type objectType) => typeof(FeatureId).IsAssignableFrom(objectType);
    }
}
