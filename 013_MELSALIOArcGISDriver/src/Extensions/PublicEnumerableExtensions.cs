/*
 * ContainsAll is true when every distinct item of values appears in source under default equality.
 * Empty values give true, duplicates don't matter, and a null argument throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class PublicEnumerableExtensions
  {
    public static bool ContainsAll<T>(this IEnumerable<T> source, IEnumerable<T> values)
    {
      if (source == null)
      {
        throw new ArgumentNullException(nameof(source));
      }
      if (values == null)
      {
        throw new ArgumentNullException(nameof(values));
      }
      return !values.Except(source).Any();
    }
  }
}
