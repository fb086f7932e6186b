/*
 * Creates a JsonSerializationException for a reader and message by finding Newtonsoft.Json's
 * non-public static Create(JsonReader, string) through reflection and invoking it with no
 * instance; the exception is returned, not thrown.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
  internal static class JsonSerializationExceptionFactory
  {
    public static JsonSerializationException Create(JsonReader reader, string message)
    {
      BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
      System.Type[] parameterTypes = { typeof(JsonReader), typeof(string) };
      var createMethod = typeof(JsonSerializationException).GetMethod("Create", flags, null, parameterTypes, null);
      return (JsonSerializationException)createMethod.Invoke(null, new object[] { reader, message });
    }
  }
}
