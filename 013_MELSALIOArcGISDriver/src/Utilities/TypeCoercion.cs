using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;

namespace MELSALIO.ArcGIS.Driver.Utilities
{
	/// <summary>
	/// Performs type coersion.
	/// </summary>
	public static class TypeCoercion
	{
		/// <summary>
		/// Attempts to coerse an object into a value of a specified type.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static T CoerseTo<T>(object value)
		{
			return (T)CoerseTo(value, typeof(T));
		}

		/// <summary>
		/// Attempts to coerse an object into a value of a specified type.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">targetType</exception>
		public static object CoerseTo(this object value, Type targetType)
		{
			return CoerseTo(value, targetType, DefaultValueFor(targetType));
		}

		/// <summary>
		/// Attempts to coerse an object into a value of a specified type, or returns a default value.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="value">The value.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns></returns>
		public static T CoerseTo<T>(object value, T defaultValue)
		{
			return (T)CoerseTo(value, typeof(T), defaultValue);
		}

        /// <summary>
        /// Attempts to coerse an object into a value of a specified type, or returns a default value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">targetType</exception>
        public static object CoerseTo(object value, Type targetType, object defaultValue)
		{
			if (targetType == null)
			{
				throw new ArgumentNullException(nameof(targetType));
			}

			object result = null;
			// Null, DBNull and the empty string all skip conversion and give the default value.
			if (IsNotNull(value) && !IsNullOrEmptyString(value))
			{
				if (value.GetType() == targetType)
				{
					result = value;
				}
				else if (targetType == typeof(DateTime) || targetType == typeof(DateTime?))
				{
					if (value is DateTime)
					{
						result = value;
					}
					// Integer values are taken as Unix milliseconds, so 86400000 becomes 2 January
					// 1970 UTC.
					else if (value is int || value is long)
					{
						result = UnixDateTimeHelpers.DateTimeFromUnixTimestampMillis(Convert.ToInt64(value));
					}
					else
					{
						// Text without a zone is read as UTC.
						result = DateTime.Parse(value.ToString(), null, DateTimeStyles.AssumeUniversal);
					}
				}
				else if (targetType == typeof(DateTimeOffset) || targetType == typeof(DateTimeOffset?))
				{
					if (value is DateTimeOffset)
					{
						result = value;
					}
					else if (value is int || value is long)
					{
						result = UnixDateTimeHelpers.DateTimeOffsetFromUnixTimestampMillis(Convert.ToInt64(value));
					}
					else
					{
						result = DateTimeOffset.Parse(value.ToString(), null, DateTimeStyles.AssumeUniversal);
					}
				}
				else if (targetType.GetTypeInfo().IsEnum)
				{
					if (value is string)
					{
						// Names are matched ignoring case; an EnumMember value takes the place of
						// the member name, so a member with that attribute cannot be matched by
						// its own name.
						foreach (var memberName in Enum.GetNames(targetType))
						{
							var fi = targetType.GetField(memberName);
							// ReSharper disable once PossibleNullReferenceException
							var att = (EnumMemberAttribute)fi.GetCustomAttribute(typeof(EnumMemberAttribute), true);
							if (att != null && String.Equals(att.Value, (string)value, StringComparison.OrdinalIgnoreCase))
							{
								result = fi.GetValue(null);
								break;
							}
							if (att == null && String.Equals(memberName, (string)value, StringComparison.OrdinalIgnoreCase))
							{
								result = fi.GetValue(null);
								break;
							}
						}
					}
					else
					{
						// A non-string value goes through its text form, so the number 2 selects
						// the member whose value is 2.
						result = Enum.Parse(targetType, value.ToString());
					}
				}
				else
				{
					result = ConvertUsingTypeConverter(targetType, value);
				}
			}
			// An unmatched enum name leaves the result null, so the default value is returned
			// without an error.
			return result ?? defaultValue;
		}

	    private static object DefaultValueFor(Type type)
	    {
	        if (type == null)
	        {
	            throw new ArgumentNullException(nameof(type));
	        }
	        if (!type.IsValueType)
	        {
                return null;
	        }
            // For value types the default is a fresh zero instance, for example 0 for int.
            return Activator.CreateInstance(type);
	    }

	    private static T ConvertUsingTypeConverter<T>(object value)
		{
			return (T)ConvertUsingTypeConverter(typeof(T), value);
		}

		private static object ConvertUsingTypeConverter(Type targetType, object value)
		{
			object converted;
			var converter = TypeDescriptor.GetConverter(targetType);
			// Convert.ChangeType is the fallback and throws when the value cannot be converted.
			if (converter.CanConvertFrom(value.GetType()))
			{
				converted = converter.ConvertFrom(value);
			}
			else if (IsNullable(targetType))
			{
				var underlying = Nullable.GetUnderlyingType(targetType);
				// A nullable target is converted through its underlying type, so "5" to int?
				// becomes 5.
				converted = Convert.ChangeType(value, underlying);
			}
			else
			{
				converted = Convert.ChangeType(value, targetType);
			}
			return converted;
		}

		private static bool IsNotNull(object value)
		{
			return (value != null && value != DBNull.Value);
		}

		private static bool IsNullable(Type type)
		{
			return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
		}

		private static bool IsNullOrEmptyString(object value)
		{
			var str = value as string;
			return (str != null && String.IsNullOrEmpty(str));
		}
	}
}
