/*
 * Compares strings in natural order: spaces are removed, and each string is split into text pieces
 * and integer pieces for EnumerableComparer. A null string sorts before any non-null one, and two
 * nulls are equal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelsaVik.WindowsPresentation.Comparers
{
    public class NaturalSortingComparer : IComparer<string>
    {
        private static object ParseOutIntegers(string str)
        {
            // A digit run too long for an int stays a string.
            return int.TryParse(str, out var i)
                ? (object) i
                : str;
        }

        private static IEnumerable<object> CollectIntoStringsAndNumbers(string str)
        {
            // The capturing group keeps the digit runs in the split output, so "a10b" gives "a",
            // "10", "b" and "10b" gives "", "10", "b".
            var split = Regex.Split(str.Replace(" ", ""), "([0-9]+)");
            return split?.Select(ParseOutIntegers);
        }

        public int Compare(string x, string y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            return new EnumerableComparer<object>().Compare(CollectIntoStringsAndNumbers(x), CollectIntoStringsAndNumbers(y));
        }
    }
}
