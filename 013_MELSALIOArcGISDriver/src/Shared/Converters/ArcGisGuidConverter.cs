/*
 * Converts Guid values to ArcGIS GlobalID text and back.
 */
using System;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.Shared.Converters
{
    /// <summary>
    /// Writes a Guid the way ArcGIS stores GlobalIDs: braced and upper case, e.g. "{0F8FAFC0-...}".
    /// </summary>
    public sealed class ArcGisGuidConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((Guid)value).ToString("B").ToUpperInvariant());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives null, which suits Guid? properties.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // Guid.Parse accepts braced or plain text in either case, so text written by WriteJson
            // reads back to the same Guid.
            return Guid.Parse(reader.Value.ToString());
        }

        public override bool CanConvert(Type objectType) => objectType == typeof(Guid) || objectType == typeof(Guid?);
    }
}
