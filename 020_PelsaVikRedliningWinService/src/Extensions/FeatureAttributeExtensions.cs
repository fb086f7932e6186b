/*
 * Reads a value from a string-keyed attribute dictionary and converts it to the requested type.
 * The type's default is returned when the dictionary is null, the key is missing, or the value is
 * null or DBNull. An exact runtime-type match is cast directly. String, TimeSpan, Guid, DateTime,
 * DateTimeOffset and enums get their own parsing, and every other type goes through a
 * TypeDescriptor converter and then Convert.ChangeType. Only InvalidCastException is caught and
 * logged; parse errors such as FormatException reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using log4net;

namespace PelsaVik.Redlining.WinService.Extensions
{
    internal static class FeatureAttributeExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static T Get<T>(this IDictionary<string, object> dictionary, string key)
        {
            // Stays default(T) on every early exit and after a logged cast failure, e.g. 0 for int
            // or null for string.
            var retval = default(T);

            if (dictionary != null && dictionary.TryGetValue(key, out var value))
            {
                try
                {
                    if (value.IsNotNull())
                    {
                        // handle explicitly some important types related to ArcGIS.
                        if (value.GetType() == typeof(T))
                        {
                            // Needs the exact runtime type, so a derived type falls through to the
                            // later branches.
                            retval = (T)value;
                        }
                        else if (typeof(T) == typeof(string))
                        {
                            retval = (T)(object)value.ToString();
                        }
                        else if (typeof(T) == typeof(TimeSpan))
                        {
                            retval = (T)(object)TimeSpan.Parse(value.ToString());
                        }
                        else if (typeof(T) == typeof(Guid))
                        {
                            retval = (T)(object)Guid.Parse(value.ToString());
                        }
                        else if (typeof(T) == typeof(DateTime))
                        {
                            if (value is int || value is long)
                            {
                                // An int or long is read as milliseconds since the Unix epoch and
                                // handed to the helper.
                                retval = (T)(object)MELSALIO.ArcGIS.Driver.Utilities.UnixDateTimeHelpers.DateTimeFromUnixTimestampMillis(Convert.ToInt64(value));
                            }
                            else
                            {
                                // A string with no offset is treated as UTC; without
                                // AdjustToUniversal, DateTime.Parse returns the result converted
                                // to local time.
                                retval = (T)(object)DateTime.Parse(value.ToString(), null, System.Globalization.DateTimeStyles.AssumeUniversal);
                            }
                        }
                        else if (typeof(T) == typeof(DateTimeOffset))
                        {
                            if (value is int || value is long)
                            {
                                retval = (T)(object)MELSALIO.ArcGIS.Driver.Utilities.UnixDateTimeHelpers.DateTimeOffsetFromUnixTimestampMillis(Convert.ToInt64(value));
                            }
                            else
                            {
                                retval = (T)(object)DateTimeOffset.Parse(value.ToString(), null, System.Globalization.DateTimeStyles.AssumeUniversal);
                            }
                        }
                        else if (typeof(T).IsEnum)
                        {
                            // Accepts member names or numeric text, so a stored 2 becomes "2" and
                            // maps to the member valued 2.
                            retval = (T)Enum.Parse(typeof(T), value.ToString());
                        }
                        else
                        {
                            var type = typeof(T);
                            var conv = System.ComponentModel.TypeDescriptor.GetConverter(type);
                            if (conv.CanConvertFrom(value.GetType()))
                            {
                                retval = (T)conv.ConvertFrom(value);
                            }
                            else if (IsNullable(type))
                            {
                                // handle known nullable types subject to upgrades due to ArcGIS.
                                var t = Nullable.GetUnderlyingType(type);
                                // Converts to the underlying type, e.g. a long 5 requested as int?
                                // becomes int 5, which unboxes as int?.
                                retval = (T)Convert.ChangeType(value, t);
                            }
                            else
                            {
                                // Throws InvalidCastException for unsupported pairs; the catch
                                // below turns that into a warning and the default.
                                retval = (T)Convert.ChangeType(value, type);
                            }
                        }
                    }
                }
                catch (InvalidCastException ex)
                {
                    var msg = string.Format("Cannot convert key '{0}' value '{1}' from {2} to {3}.", key, value, value?.GetType().Name ?? "null", typeof(T).Name);
                    Log.Warn(msg, ex);
                }
            }

            return retval;
        }

        private static bool IsNotNull(this object value)
        {
            // DBNull from database-backed sources counts as missing, just like null.
            return value != null && value != DBNull.Value;
        }

        private static bool IsNullable(Type type)
        {
            // True only for closed Nullable<> types such as int?, not for reference types.
            return type.GetTypeInfo().IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
