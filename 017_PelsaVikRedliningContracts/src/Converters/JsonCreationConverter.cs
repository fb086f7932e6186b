/*
 * Base for reading a type whose concrete class is chosen from the JSON itself. ReadJson buffers
 * the whole object, asks the subclass's Create for an empty instance picked from that buffer, and
 * then has the serializer populate the instance through a second reader over the same buffer.
 * Writing is switched off through CanWrite, so values are written the serializer's default way.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelsaVik.Redlining.Contracts.Converters
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jsonObject);

        public override bool CanConvert(Type objectType)
        {
            // Accepts T and any type derived from it, such as FeatureEditResource.Insert when T is
            // FeatureEditResource.
            return typeof(T).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loading the object consumes it from the reader, which is why Populate needs the
            // fresh reader made below.
            var jObject = JObject.Load(reader);

            var target = Create(objectType, jObject);
            using (var copiedReader = CopyReaderForObject(reader, jObject))
            {
                serializer.Populate(copiedReader, target);
            }

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanWrite => false;

        /// <summary>
        /// Carries over the original reader's settings so dates, floats and depth limits are
        /// handled the same way while populating.
        /// </summary>
        private static JsonReader CopyReaderForObject(JsonReader reader, JObject jObject)
        {
            var jObjectReader = jObject.CreateReader();
            jObjectReader.Culture = reader.Culture;
            jObjectReader.DateFormatString = reader.DateFormatString;
            jObjectReader.DateParseHandling = reader.DateParseHandling;
            jObjectReader.DateTimeZoneHandling = reader.DateTimeZoneHandling;
            jObjectReader.FloatParseHandling = reader.FloatParseHandling;
            jObjectReader.MaxDepth = reader.MaxDepth;
            jObjectReader.SupportMultipleContent = reader.SupportMultipleContent;

            return jObjectReader;
        }
    }
}
