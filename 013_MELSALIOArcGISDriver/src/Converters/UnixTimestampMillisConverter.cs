/*
 * Converts between dates and JSON integers that count milliseconds since the Unix epoch. Writing
 * turns a DateTime or DateTimeOffset into millis and passes a long or int through unchanged.
 * Reading maps an integer token to the target type and returns a date token as parsed. Nullable
 * targets accept JSON null, and non-nullable ones reject it.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.Utilities;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public class UnixTimestampMillisConverter : JsonConverter
    {
        /// <summary>
        /// CanConvert matches these exact types only, so it does not claim nullable forms such as
        /// DateTime?, even though ReadJson handles them.
        /// </summary>
        private readonly Type[] _types = {typeof(DateTime), typeof(DateTimeOffset), typeof(long), typeof(int)};

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            long millisValue;
            if (value is DateTime dateTimeValue)
            {
                millisValue = dateTimeValue.AsUnixTimestampMillis();
            }
            else if (value is DateTimeOffset dateTimeOffsetValue)
            {
                millisValue = dateTimeOffsetValue.AsUnixTimestampMillis();
            }
            else if (value is long || value is int)
            {
                // Already millis, as ReadJson gives them for a long or int target.
                millisValue = Convert.ToInt64(value);
            }
            else
            {
                throw new JsonSerializationException($"Unexpected value when converting date. Expected DateTime or DateTimeOffset, got {value.GetType().Name}.");
            }

            writer.WriteValue(millisValue);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var isNullable = IsNullableType(objectType);
            // t is the type actually produced: DateTimeOffset? becomes DateTimeOffset, and a plain
            // type stays itself.
            var t = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    if (IsNullableType(objectType))
                        return null;
                    throw new JsonSerializationException($"Cannot convert null value to {objectType}.");

                case JsonToken.Date:
                    if (t == typeof(DateTimeOffset) && !(reader.Value is DateTimeOffset))
                        return new DateTimeOffset((DateTime)reader.Value);
                    return reader.Value;

                case JsonToken.Integer:
                    var millisString = reader.Value.ToString();
                    if (string.IsNullOrEmpty(millisString) && isNullable)
                    {
                        return null;
                    }

                    // The integer's text is parsed as a long, so a value beyond long's range
                    // throws OverflowException; for example, 1500 stays 1500 for a long target.
                    var millis = long.Parse(millisString);
                    if (t == typeof(DateTimeOffset))
                    {
                        return UnixDateTimeHelpers.DateTimeOffsetFromUnixTimestampMillis(millis);
                    }
                    if (t == typeof(DateTime))
                    {
                        return UnixDateTimeHelpers.DateTimeFromUnixTimestampMillis(millis);
                    }

                    // A target of long or int gets the millis themselves.
                    return t == typeof(long) ? (object)millis : (int)millis;

                default:
                    throw new JsonSerializationException($"Unexpected token parsing date. Expected String, got {reader.TokenType}.");
            }
        }

        public override bool CanConvert(Type objectType)
        {
            return _types.Any(t => t == objectType);
        }

        private static bool IsNullableType(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException(nameof(t));
            }

            // True only for Nullable<T> types such as int?; other generics such as List<int> give
            // false.
            return t.GetTypeInfo().IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
