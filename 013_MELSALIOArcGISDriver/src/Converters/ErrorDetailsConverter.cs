/*
 * Reads error details that arrive as a single string, an array of strings or null, and returns
 * them as a string array or null. ReadJson branches on the current token and hands arrays to
 * ReadStringArray, which advances the reader through the elements and stops at the closing
 * bracket. Writing is not supported.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public sealed class ErrorDetailsConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET writes the value with its default serialization instead of
        /// calling WriteJson.
        /// </summary>
        public override bool CanWrite { get; } = false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            object result = null;
            switch (reader.TokenType)
            {
                case JsonToken.StartArray:
                    result = ReadStringArray(reader);
                    break;
                case JsonToken.String:
                    var value = (string) reader.Value;
                    // An empty string gives null rather than a one-element array, while "x" gives
                    // {"x"}.
                    if (!string.IsNullOrEmpty(value))
                    {
                        result = new[] {value};
                    }

                    break;
                case JsonToken.Null:
                    break;
                default:
                    throw
                        JsonSerializationExceptionFactory.Create(
                            reader,
                            $"Unexpected token parsing error details. Expected string or string array, got {reader.TokenType}.")
                        ;
            }

            return result;
        }

        /// <summary>
        /// Called with the reader on StartArray. It collects strings, skips comments and returns on
        /// EndArray, so ["a","b"] gives {"a","b"} and [] gives an empty array. Numbers, nulls or
        /// nested arrays throw.
        /// </summary>
        private static string[] ReadStringArray(JsonReader reader)
        {
            var details = new List<string>();

            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonToken.String:
                        details.Add((string) reader.Value);
                        break;

                    case JsonToken.EndArray:
                        return details.ToArray();
                    case JsonToken.Comment:
                        break;
                    default:
                        throw JsonSerializationExceptionFactory.Create(
                            reader,
                            $"Unexpected token when reading strings: {reader.TokenType}");
                }
            }

            // Reached when the input ends before the closing bracket.
            throw JsonSerializationExceptionFactory.Create(reader, "Unexpected end when reading strings.");
        }

        /// <summary>
        /// Matches only string and IEnumerable&lt;string&gt; exactly, not string[] or
        /// List&lt;string&gt;.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(string) || objectType == typeof(IEnumerable<string>);
    }
}
