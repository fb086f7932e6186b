/*
 * Adds a Replace overload that takes a StringComparison. For example, "aAa" with "a" replaced by
 * "b" under OrdinalIgnoreCase gives "bbb".
 */
using System;
using System.Text;

namespace PelsaVik.Services.Common.Extensions
{
    public static class StringExtensions
    {
        public static string Replace(this string s, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (s == null)
                return null;

            // An empty pattern would match at every index without moving forward, so the input
            // comes back unchanged.
            if (String.IsNullOrEmpty(oldValue))
                return s;

            StringBuilder builder = new StringBuilder(Math.Min(4096, s.Length));
            int index = 0;
            while (true)
            {
                int pos = s.IndexOf(oldValue, index, comparisonType);
                if (pos < 0)
                    break;
                builder.Append(s, index, pos - index);
                builder.Append(newValue);
                // The scan resumes after the end of each match, so matches never overlap.
                index = pos + oldValue.Length;
            }

            builder.Append(s, index, s.Length - index);
            return builder.ToString();
        }
    }
}
