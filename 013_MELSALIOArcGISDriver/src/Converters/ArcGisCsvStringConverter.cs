/*
 * Converts one-argument generic collections to and from a single JSON string of delimited values.
 * Writing serializes each non-null element to compact JSON, strips the surrounding quotes and
 * joins the results with commas. Reading splits the string, creates a collection of the requested
 * type and adds each converted entry through a dynamic Add call. ArcGisConstant element types are
 * read by deserializing each entry as a JSON string, other types go through CoerseTo, and entries
 * that come back null are dropped. CanConvert and the interface branch of ReadJson share
 * IsOpenGenericAssignableFrom for their type checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Utilities;

namespace MELSALIO.ArcGIS.Driver.Converters
{
    public sealed class ArcGisCsvStringConverter : JsonConverter
    {
        /// <summary>
        /// Reading accepts any of these delimiters, but writing always joins with a comma, so "a;b"
        /// is read as two entries and written back as "a,b".
        /// </summary>
        private static readonly char[] Separators = { ',', ';', ':', '|' };

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // The explicit cast throws InvalidCastException if the value is not enumerable.
            var objects = (IEnumerable)value;
            // OfType drops null elements, and Trim removes the quotes JSON puts around strings, so
            // the elements 1 and "x" become 1 and x.
            var serializedObjects = objects
                .OfType<object>()
                .Select(i => JsonConvert.SerializeObject(i, Formatting.None))
                .Select(x => x?.Trim('"'));

            // An empty collection is written as an empty string.
            var output = string.Join(",", serializedObjects);
            writer.WriteValue(output);
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                // Short-cut via the "null" token
                return null;
            }

            // Empty pieces are removed before trimming, so "a,,b" gives a and b, while " , "
            // leaves two empty strings. The query runs lazily, in the foreach below.
            var objects = ((string) reader.Value)
                .Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim());
            // Single throws unless the type has exactly one generic argument, so arrays such as
            // int[] fail here.
            var elementType = objectType.GetGenericArguments().Single();

            object target;
            if (objectType.IsInterface)
            {
                // ISet is tested first because an ISet<T> also passes the IEnumerable<T> test and
                // would otherwise get a List.
                if (IsOpenGenericAssignableFrom(typeof(ISet<>), objectType))
                {
                    target = Activator.CreateInstance(typeof(HashSet<>).MakeGenericType(elementType));
                }
                else if (IsOpenGenericAssignableFrom(typeof(IEnumerable<>), objectType))
                {
                    target = Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                }
                else
                {
                    var objectTypeName = objectType.Name;
                    throw JsonSerializationExceptionFactory.Create(
                        reader,
                        $"Unsupported object type {objectTypeName}");
                }
            }
            else
            {
                // Concrete types are created through their parameterless constructor.
                // existingValue is never used, so a new collection is always returned.
                target = Activator.CreateInstance(objectType);
            }

            foreach (var obj in objects)
            {
                if (typeof(ArcGisConstant).IsAssignableFrom(elementType))
                {
                    // The entry is wrapped in quotes so it is read as a JSON string, for example
                    // asc becomes "asc" before conversion to the constant type.
                    var value = JsonConvert.DeserializeObject($"\"{obj}\"", elementType);
                    if (value == null)
                    {
                        continue;
                    }

                    // ReSharper disable once SuspiciousTypeConversion.Global
                    // ReSharper disable once UsageOfDynamicKeyword
                    // ReSharper disable once DynamicDependency

                    dynamic t = target;

                    // ReSharper disable once DynamicDependency
                    t.Add((dynamic) value);
                }
                else
                {
                    var value = obj.CoerseTo(elementType);
                    if (value == null)
                    {
                        continue;
                    }

                    // ReSharper disable once UsageOfDynamicKeyword
                    dynamic t = target;
                    // Add is bound at run time, so the target type needs an Add method that
                    // accepts the element.
                    t.Add((dynamic) value);
                }
            }

            return target;
        }

        /// <summary>
        /// True for types such as List&lt;string&gt; or ISet&lt;int&gt;, whose single generic
        /// argument makes them an IEnumerable of it. False for arrays and for two-argument types
        /// such as Dictionary.
        /// </summary>
        public override bool CanConvert(Type objectType) => IsOpenGenericAssignableFrom(typeof(IEnumerable<>), objectType);

        /// <summary>
        /// Closes targetType over sourceType's single argument and tests assignment. For example,
        /// ISet&lt;&gt; with HashSet&lt;int&gt; tests ISet&lt;int&gt; against HashSet&lt;int&gt;.
        /// The result is false when there are zero or several arguments.
        /// </summary>
        private static bool IsOpenGenericAssignableFrom(Type targetType, Type sourceType)
        {
            var result = false;
            var arguments = sourceType.GetGenericArguments();
            if (arguments.Length == 1)
            {
                result = targetType.MakeGenericType(arguments).IsAssignableFrom(sourceType);
            }

            return result;
        }
    }
}
