/*
 * Json.NET converter that builds T, or arrays and lists of T, by letting a factory choose the
 * concrete object from the raw JSON. ReadJson skips comments and dispatches on the current token.
 * An object is buffered into a JObject, handed to the factory, then filled by the serializer
 * through a reader carrying the outer reader's settings. Arrays are read element by element
 * through ReadJson again, so nested arrays and objects recurse. A null token or a null factory
 * result yields null.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace PelsaVik.Services.Common.TypeFactories
{
    public class JsonCreationConverter<T> : CustomCreationConverter<T>
    {
        private readonly IJsonCreationFactory<T> _factory;

        public JsonCreationConverter(IJsonCreationFactory<T> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        /// <summary>
        /// The type alone cannot choose a concrete object, so creation happens only in ReadObject,
        /// where the factory also sees the JSON. This path throws.
        /// </summary>
        public override T Create(Type objectType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepts T and its subtypes, plus any type assignable to IEnumerable&lt;T&gt; such as T[]
        /// or List&lt;T&gt;. Those collections are handled by ReadArray.
        /// </summary>
        public override bool CanConvert(Type objectType) =>
            typeof(T).GetTypeInfo().IsAssignableFrom(objectType.GetTypeInfo()) ||
            typeof(System.Collections.Generic.IEnumerable<T>).GetTypeInfo()
                .IsAssignableFrom(objectType.GetTypeInfo());

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Leading comments are skipped so the dispatch sees the first real token.
            while (reader.TokenType == JsonToken.Comment)
            {
                reader.Read();
            }

            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader, objectType, serializer);
                case JsonToken.StartArray:
                    return ReadArray(reader, objectType, serializer);
                case JsonToken.Null:
                    return null;
                default:
                    // Any other token, such as a bare string or number, fails with its line and
                    // position when the reader tracks them, and with 0 and 0 otherwise.
                    var li = 0;
                    var lp = 0;
                    if (reader is IJsonLineInfo lineInfo && lineInfo.HasLineInfo())
                    {
                        li = lineInfo.LineNumber;
                        lp = lineInfo.LinePosition;
                    }
                    throw new JsonReaderException($"Unrecognized token: {reader.TokenType}", reader.Path, li, lp, null);
            }
        }

        /// <summary>
        /// Arrays give their element type and generic containers give their first type argument, so
        /// List&lt;T&gt; gives T.
        /// </summary>
        private static Type GetElementType(Type arrayOrGenericContainer)
        {
            return arrayOrGenericContainer.IsArray ? arrayOrGenericContainer.GetElementType() : arrayOrGenericContainer.GenericTypeArguments.FirstOrDefault();
        }

        private static IList CreateCompatibleList(Type targetContainerType, Type elementType)
        {
            var type = targetContainerType;

            //    notes    type is array or innterfacetype  --- need concret type asgin to a array or instance that
            //  IList<> is a list of unknown type, it need a known type for the nstance
            if (type.IsArray || type.GetTypeInfo().IsAbstract)
            {
                return (IList) Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(new[] {elementType}));
            }

            // A concrete target is created with its parameterless constructor and must implement
            // non-generic IList for the cast to succeed.
            return (IList) Activator.CreateInstance(targetContainerType);
        }

        private IList ReadArray(JsonReader reader, Type targetType, JsonSerializer serializer)
        {
            var elementType = GetElementType(targetType);
            var targetContainer = CreateCompatibleList(targetType, elementType);

            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray)
                {
                    break;
                }
                // Each element goes back through ReadJson with the element type, so nested objects
                // reach the factory and nested arrays recurse.
                var res = ReadJson(reader, elementType, null, serializer);

                // Null elements and null factory results are dropped, so [x, null, y] yields two
                // items.
                if (res != null)
                {
                    targetContainer.Add(res);
                }
            }

            if (!targetType.IsArray)
            {
                return targetContainer;
            }

            // The array is sized to the items actually kept, then filled from the list.
            var array = Array.CreateInstance(targetType.GetElementType(), targetContainer.Count);
            targetContainer.CopyTo(array, 0);
            return array;
        }

        private object ReadObject(JsonReader reader, Type objectType, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Loading the whole object first lets the factory inspect any property, such as a type
            // field, before choosing what to create.
            var jObject = JObject.Load(reader);

            var target = _factory.Create(objectType, jObject);

            // A null result from the factory skips population entirely.
            if (target == null)
            {
                return null; // Added to make sure Null could be handled

            }

            // Population reads from a fresh reader over the buffered object, because the original
            // reader has already moved past it.
            using (var jObjectReader = CopyReaderForObject(reader, jObject))
            {
                try
                {
                    serializer.Populate(jObjectReader, target);
                }
                catch (Exception e)
                {
                    // Populate errors are written to the console and passed on to the caller.
                    Console.WriteLine(e.Message);
                    throw;
                }
            }

            return target;
        }

        public static JsonReader CopyReaderForObject(JsonReader reader, JToken jToken)
        {
            // JToken.CreateReader starts with default settings. Copying the outer reader's
            // culture, date, float, depth and multiple-content settings makes nested values read
            // the same way.
            var jObjectReader = jToken.CreateReader();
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
