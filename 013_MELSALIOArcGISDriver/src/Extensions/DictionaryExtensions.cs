/*
 * Reads a typed value from a string-keyed object dictionary. A null dictionary or a missing key
 * yields default(T); otherwise the value goes through TypeCoercion.CoerseTo, and an
 * InvalidCastException is rewrapped with the key, the value and both type names.
 */
using System;
using System.Collections.Generic;
using MELSALIO.ArcGIS.Driver.Utilities;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class DictionaryExtensions
  {
    public static T Get<T>(this IDictionary<string, object> dictionary, string key)
    {
      var value = default(T);
      object o;
      if (dictionary != null && dictionary.TryGetValue(key, out o))
      {
        try
        {
          value = TypeCoercion.CoerseTo<T>(o);
        }
        catch (InvalidCastException e)
        {
          throw new Exception($"Cannot convert key '{key}' value '{o}' from {o?.GetType().Name ?? "null"} to {typeof(T).Name}.", e);
        }
      }
      return value;
    }
  }
}
