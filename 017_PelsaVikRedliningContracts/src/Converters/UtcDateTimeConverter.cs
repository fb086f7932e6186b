/*
 * Keeps DateTime and DateTimeOffset values in UTC in both directions. Writing converts to
 * universal time and emits the round-trip "O" format. Reading takes a JSON null, a Date token the
 * reader has already parsed, or a string, and returns a UTC value of the target type. CanConvert
 * matches only the two non-nullable types exactly. ReadJson still unwraps Nullable<T> for nullable
 * properties that name this converter, such as the optional dates in AssignmentResource.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Contracts.Converters
{
    public class UtcDateTimeConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            string dateString;

            if (value is DateTime dt)
            {
                // A DateTime of Unspecified kind is treated as local by ToUniversalTime. A Utc
                // value is written with a trailing "Z".
                dateString = dt.ToUniversalTime().ToString("O");
            }
            else if (value is DateTimeOffset dto)
            {
                // The instant is kept and the offset becomes +00:00. For example, 10:00 at +02:00
                // is written as 08:00 at +00:00.
                dateString = dto.ToUniversalTime().ToString("O");
            }
            else
            {
                // Any other value type, such as a string, is rejected rather than written as is.
                throw new JsonSerializationException($"Unexpected value when converting date. Expected DateTime or DateTimeOffset, got {value.GetType().Name}.");
            }

            writer.WriteValue(dateString);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Nullability decides whether null or empty input is allowed. The underlying type t
            // decides whether a DateTime or a DateTimeOffset is produced.
            var isNullable = IsNullableType(objectType);
            var t = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

            object result;
            switch (reader.TokenType)
            {
                case JsonToken.Null:
                    if (isNullable)
                    {
                        result = null;
                    }
                    else
                    {
                        throw new JsonSerializationException($"Cannot convert null value to {objectType}.");
                    }
                    break;
                case JsonToken.Date:
                    {
                        // The reader produced a DateTime but the target wants an offset. A Local
                        // or Unspecified value is wrapped with the machine's local offset, a Utc
                        // value with zero, and the result is then shifted to UTC.
                        if (t == typeof(DateTimeOffset) && !(reader.Value is DateTimeOffset))
                        {
                            result = new DateTimeOffset((DateTime)reader.Value).ToUniversalTime();
                        }
                        else if (reader.Value is DateTime dateValue)
                        {
                            // A local value is converted to UTC; any other kind is relabelled as UTC.
                            result = dateValue.Kind == DateTimeKind.Local
                                ? dateValue.ToUniversalTime()
                                : DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
                        }
                        else if (t == typeof(DateTimeOffset))
                        {
                            // The reader already parsed a DateTimeOffset; it is shifted to UTC.
                            result = ((DateTimeOffset)reader.Value).ToUniversalTime();
                        }
                        else
                        {
                            // Reached only when t is neither of the two date types.
                            result = null;
                        }
                    }
                    break;
                case JsonToken.String:
                    {
                        var sourceString = reader.Value.ToString();

                        // An empty string becomes null only for nullable targets. For non-nullable
                        // targets it falls through to Parse, which rejects it.
                        if (string.IsNullOrEmpty(sourceString) && isNullable)
                        {
                            result = null;
                        }
                        else if (t == typeof(DateTimeOffset))
                        {
                            // The offset written in the string is kept as parsed, and a string
                            // with no offset gets the local offset.
                            result = DateTimeOffset.Parse(sourceString);
                        }
                        else if (t == typeof(DateTime))
                        {
                            // A string without an offset is taken as UTC; one with an offset is
                            // converted to UTC.
                            result = DateTime.Parse(sourceString, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                        }
                        else
                        {
                            result = null;
                        }
                    }
                    break;
                default:
                    // Numbers, booleans, objects and arrays are rejected.
                    throw new JsonSerializationException($"Unexpected token parsing date. Expected String, got {reader.TokenType}.");
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            // An exact type match, so DateTime? and DateTimeOffset? are not matched here.
            return _types.Any(t => t == objectType);
        }

        /// <summary>
        /// Throws for a null type. Otherwise it is true only for closed Nullable&lt;T&gt; types.
        /// </summary>
        private static bool IsNullableType(Type t)
        {
            if (t == null)
            {
                throw new ArgumentNullException(nameof(t));
            }

            return t.GetTypeInfo().IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        private readonly Type[] _types = { typeof(DateTime), typeof(DateTimeOffset) };
    }
}
