using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;

namespace PelsaVik.KvStorage.SDK
{
	/// <summary>
	/// Query parameters keyed case-insensitively, so "TenantId" and "tenantId" are the same entry.
	/// </summary>
	public class ParameterCollection : IEnumerable<KeyValuePair<string, string>>
	{
		private readonly IDictionary<string, string> _parameters;

		public ParameterCollection()
		{
			this._parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// A null value renders as a bare flag in the query string, with no "=".
		/// </summary>
		public void Set(string name)
		{
			this._parameters[name] = null;
		}

		/// <summary>
		/// Set overwrites an existing entry; Add throws on a duplicate name.
		/// </summary>
		public void Set(string name, string value)
		{
			this._parameters[name] = value;
		}

		public void Set(string name, object value)
		{
			this._parameters[name] = Stringify(value);
		}

		public void Add(string name)
		{
			this._parameters.Add(name, null);
		}

		public void Add(string name, string value)
		{
			this._parameters.Add(name, value);
		}

		public void Add(string name, object value)
		{
			this.Add(name, Stringify(value));
		}

		/// <summary>
		/// Strings passed as object go through JSON serialization and come out quoted, unlike the
		/// string overloads.
		/// </summary>
		static string Stringify(object value)
		{
			var result = value?.ToString();
			if (value != null)
			{
				// If the value is an enum, we don't want to use the enum name,
				// but rather the enum member value when specified.
				var valueType = value.GetType();
				var valueTypeInfo = valueType.GetTypeInfo();
				if (valueTypeInfo.IsEnum)
				{
					// Enum values that are not a single named member, such as combined flags, give
					// no field here.
					var memberInfo = valueType.GetRuntimeField(value.ToString());
					var enumMember = memberInfo.GetCustomAttribute<EnumMemberAttribute>(inherit: true);
					if (enumMember != null)
					{
						result = enumMember.Value;
					}
				}
				else if (valueType == typeof(bool))
				{
					// Since `bool.ToString` is part of the .NET framework and thus cannot be relied upon
					// to be consistent on both the server and client side, we have to handle it
					// manually. This gives us control over which values to use and how to format the output
					// should the need arise outside the client-server sphare of influence. In short
					// this allows us to support all supported `bool`-string JSON representations,
					// i.e. True/False, true/false, T/F, t/f, etc.
					result = ((bool)value) ? "true" : "false";
				}
				else
				{
					// Non-enum, non-bool values are sent in their JSON form, so numbers stay bare
					// and objects become compact JSON.
					result = JsonConvert.SerializeObject(value, Formatting.None);
				}
			}
			return result;
		}

		public bool Contains(string name)
		{
			return _parameters.ContainsKey(name);
		}

		public string ToQueryString()
		{
			// Entries with a blank name are dropped, and order follows dictionary enumeration.
			var pairs = this.Where(IsValidQueryItem).Select(AsString);
			return string.Join("&", pairs);
		}

		private static bool IsValidQueryItem(KeyValuePair<string, string> pair)
		{
			return !string.IsNullOrWhiteSpace(pair.Key);
		}

		private static string AsString(KeyValuePair<string, string> pair)
		{
			// Null and empty values both produce just the key, so "x" with "" and "x" with null
			// look the same on the wire.
			var value = pair.Value ?? string.Empty;
			var key = pair.Key;

			if (!string.IsNullOrEmpty(value))
			{
				// Only the value is URL-encoded; the key is sent as given.
				return key + "=" + WebUtility.UrlEncode(value);
			}
			return key;
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}
	}
}
