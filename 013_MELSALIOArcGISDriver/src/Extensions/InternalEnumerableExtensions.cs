/*
 * Yield wraps one item as a lazy one-element sequence. Then chains two actions, running first and
 * then second and skipping either one that is null.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  internal static class InternalEnumerableExtensions
  {
    public static IEnumerable<T> Yield<T>(this T item)
    {
      yield return item;
    }

    public static Action<T> Then<T>(this Action<T> first, Action<T> second)
    {
      return t =>
      {
        first?.Invoke(t);
        second?.Invoke(t);
      };
    }
  }
}
