/*
 * Adds values to a NameValueCollection only when they exist: null strings, optionally empty
 * strings, and empty nullable structs are skipped, leaving any earlier value for that name
 * untouched.
 */
using System;
using System.Collections.Specialized;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    public static class NameValueCollectionExtensions
    {
        public static void SetIfNotNull(this NameValueCollection self, string name, string value)
        {
            // Setting through the indexer replaces all values stored under that name rather than
            // appending.
            if (value != null)
                self[name] = value;
        }

        public static void SetIfNotNullOrEmpty(this NameValueCollection self, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                self[name] = value;
        }

        public static void SetIfHasValue<TValue>(this NameValueCollection self, string name, TValue? value)
            where TValue : struct
        {
            self.SetIfHasValue(name, value, null);
        }

        public static void SetIfHasValue<TValue>(this NameValueCollection self, string name, TValue? value, Func<TValue, string> stringify)
            where TValue : struct
        {
            // Interpolation formats with the current culture, so a double 1.5 may become "1,5";
            // pass stringify to choose the format.
            string DefaultStringify(TValue x) => $"{x}";

            stringify = stringify ?? DefaultStringify;

            if (value.HasValue)
                self[name] = stringify(value.Value);
        }
    }
}
