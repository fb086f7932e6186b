/*
 * Adds each item of a sequence to a set in order. ISet.Add ignores items already present, and a
 * null set or sequence throws.
 */
using System;
using System.Collections.Generic;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  internal static class SetExtensions
  {
    public static void AddRange<T>(this ISet<T> set, IEnumerable<T> collection)
    {
      if (set == null)
      {
        throw new ArgumentNullException(nameof(set));
      }
      if (collection == null)
      {
        throw new ArgumentNullException(nameof(collection));
      }
      foreach (T item in collection)
      {
        set.Add(item);
      }
    }
  }
}
