/*
 * Yield wraps one item as a one-element sequence. Then returns an action that runs first and then
 * second on the same argument, and it skips either one if it is null.
 */
using System;
using System.Collections.Generic;

namespace PelsaVik.KvStorage.SDK.Extensions
{
    static class EnumerableExtensions
    {
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        public static Action<T> Then<T>(this Action<T> first, Action<T> second)
        {
            return (t) =>
            {
                first?.Invoke(t);
                second?.Invoke(t);
            };
        }
    }
}
