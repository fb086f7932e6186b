/*
 * Lets a KeyValuePair be deconstructed into key and value, as in foreach (var (k, v) in
 * dictionary).
 */
using System.Collections.Generic;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    internal static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> kvp, out TKey key, out TValue value )
        {
            key = kvp.Key;
            value = kvp.Value;
        }
    }
}
