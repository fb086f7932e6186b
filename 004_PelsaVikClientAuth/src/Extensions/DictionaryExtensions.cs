/*
 * Replaces a dictionary's whole contents in place, clearing it first and then adding every pair
 * from the source in order.
 */
using System.Collections.Generic;

namespace PelsaVik.Client.Auth.Extensions
{
    internal static class DictionaryExtensions
    {

        public static void ReplaceWith<TKey, TValue>(this IDictionary<TKey, TValue> src, IEnumerable<KeyValuePair<TKey, TValue>> other)
        {
            src.Clear();

            foreach (var kvp in other)
                src.Add(kvp.Key, kvp.Value);
        }
    }
}
