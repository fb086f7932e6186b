/*
 * Converts DateTimeOffset values to DateTime values marked with Kind Utc, so 10:00 at offset
 * +02:00 becomes 08:00 UTC. A missing nullable value maps to DateTime.MinValue marked Utc instead
 * of throwing.
 */
using System;

namespace PelsaVik.Client.Auth.Extensions
{
    internal static class DateTimeExtensions
    {
        public static DateTime ToUtcDateTime(this DateTimeOffset time)
        {
            return DateTime.SpecifyKind(time.ToUniversalTime().DateTime, DateTimeKind.Utc);
        }
        public static DateTime ToUtcDateTime(this DateTimeOffset? time)
        {
            if (!time.HasValue)
            {
                return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
            }

            var utc = time.Value.ToUniversalTime();

            return DateTime.SpecifyKind(utc.DateTime, DateTimeKind.Utc);
        }
    }
}
