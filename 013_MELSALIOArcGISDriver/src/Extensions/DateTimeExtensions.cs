/*
 * Converts a DateTime to whole seconds or milliseconds since the UTC Unix epoch, shifting it to
 * UTC first; the long cast truncates any fraction toward zero.
 */
using System;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class DateTimeExtensions
  {
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long AsUnixTimestampSeconds(this DateTime value)
    {
      return (long)(value.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static long AsUnixTimestampMillis(this DateTime value)
    {
      return (long)(value.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
    }
  }
}
