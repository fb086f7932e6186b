using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Shared.Converters;

namespace MELSALIO.ArcGIS.Driver
{
    public class ParameterCollection : IEnumerable<KeyValuePair<string, string>>
    {
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.None,
            Converters = new List<JsonConverter>
            {
                new ArcGisGuidConverter()
            }
        };

        private readonly IDictionary<string, string> _parameters;

        public ParameterCollection()
        {
            // Names are case-insensitive, so "F" and "f" are the same parameter.
            _parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Set a parameter without providing a value.  Any value previously set for the
        /// parameter is cleared.
        /// </summary>
        /// <param name="name">The parameter's name</param>
        public void Set(string name)
        {
            // A null value makes the name appear with no "=" in the query string.
            _parameters[name] = null;
        }

        /// <summary>
        /// Set a parameter's string value.
        /// </summary>
        public void Set(string name, string value)
        {
            _parameters[name] = value;
        }

        /// <summary>
        /// Set a parameter's value using the string representation of <paramref name="value"/>.
        /// </summary>
        /// <remarks>
        /// This method has special handling for enumerated values, checking for the <see cref="EnumMemberAttribute"/>.  
        /// If present, then the value of the attribute will be used.
        /// </remarks>
        public void Set(string name, object value)
        {
            _parameters[name] = Stringify(value);
        }

        /// <summary>
        /// Add a parameter without providing a value.
        /// </summary>
        /// <param name="name">The parameter's name</param>
        public void Add(string name)
        {
            // Unlike Set, Add throws if the name, in any case, is already present.
            _parameters.Add(name, null);
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        public void Add(string name, string value)
        {
            _parameters.Add(name, value);
        }

        /// <summary>
        /// Adds a parameter.
        /// </summary>
        /// <remarks>
        /// This method has special handling for enumerated values, checking for the <see cref="EnumMemberAttribute"/>.  
        /// If present, then the value of the attribute will be used.
        /// </remarks>
        public void Add(string name, object value)
        {
            Add(name, Stringify(value));
        }

        private static string Stringify(object value)
        {
            string stringValue = value?.ToString();
            if (value != null)
            {
                // handle enum's specifically
                Type type = value.GetType();
                if (type.GetTypeInfo().IsEnum)
                {
                    // Looks up the enum member by its name; a flags combination or an undefined
                    // value has no single matching field.
                    FieldInfo enumField = type.GetField(value.ToString());
                    EnumMemberAttribute memberAttribute = enumField.GetCustomAttribute<EnumMemberAttribute>(true);
                    if (memberAttribute != null)
                    {
                        stringValue = memberAttribute.Value;
                    }
                }
                else if (type == typeof (bool))
                {
                    // Written in lower case to match JSON booleans, where ToString would give
                    // "True".
                    stringValue = (bool)value ? "true" : "false";
                }
                else if (typeof (ArcGisConstant).IsAssignableFrom(type))
                {
                    stringValue = ((ArcGisConstant) value).Name;
                }
                else
                {
                    // Everything else, including strings passed as object, is serialized as
                    // compact JSON, so the string abc becomes "abc" with quotes.
                    stringValue = JsonConvert.SerializeObject(value, SerializerSettings);
                }
            }

            return stringValue;
        }

        public bool Contains(string name)
        {
            return _parameters.ContainsKey(name);
        }

        public string ToQueryString()
        {
            var queryParams = this.Where(IsValidQueryItem).Select(AsString);
            return string.Join("&", queryParams);
        }

        /// <summary>
        /// Pairs with a blank name are left out of the query string.
        /// </summary>
        private static bool IsValidQueryItem(KeyValuePair<string, string> pair) => !string.IsNullOrWhiteSpace(pair.Key);

        private static string AsString(KeyValuePair<string, string> pair)
        {
            string value      = pair.Value ?? string.Empty;
            string parameter  = pair.Key;
            bool   hasValue   = !string.IsNullOrEmpty(value);

            // An empty or null value writes the bare name, such as "returnGeometry" instead of
            // "returnGeometry=".
            return hasValue ? $"{parameter}={WebUtility.UrlEncode(value)}" : parameter;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable) _parameters).GetEnumerator();
        }
    }
}
