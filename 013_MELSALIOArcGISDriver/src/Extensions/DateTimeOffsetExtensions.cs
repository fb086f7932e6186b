/*
 * Does the same conversion for DateTimeOffset. The UTC epoch DateTime converts implicitly to a
 * zero-offset DateTimeOffset before subtracting, and the long cast truncates fractions toward
 * zero.
 */
using System;

namespace MELSALIO.ArcGIS.Driver.Extensions
{
  public static class DateTimeOffsetExtensions
  {
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long AsUnixTimestampSeconds(this DateTimeOffset value)
    {
      return (long)(value.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    public static long AsUnixTimestampMillis(this DateTimeOffset value)
    {
      return (long)(value.ToUniversalTime() - UnixEpoch).TotalMilliseconds;
    }
  }
}
