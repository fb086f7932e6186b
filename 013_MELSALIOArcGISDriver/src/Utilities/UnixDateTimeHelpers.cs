using System;

namespace MELSALIO.ArcGIS.Driver.Utilities
{
	/// <summary>
	/// Offers conversion methods to instantiate a <see cref="DateTime"/> or <see cref="DateTimeOffset"/>
	/// from Unix timestamps.
	/// </summary>
	public static class UnixDateTimeHelpers
	{
		/// <summary>
		/// The Utc kind keeps results from being read as local time.
		/// </summary>
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Converts the number of milliseconds passed to a Unix timestamp into a DateTime value.
		/// </summary>
		/// <param name="millis">The milliseconds.</param>
		/// <returns></returns>
		public static DateTime DateTimeFromUnixTimestampMillis(long millis)
		{
			return UnixEpoch.AddMilliseconds(millis);
		}

		/// <summary>
		/// Converts the number of milliseconds passed to a Unix timestamp into a DateTimeOffset value.
		/// </summary>
		/// <param name="millis">The milliseconds.</param>
		/// <returns></returns>
		public static DateTimeOffset DateTimeOffsetFromUnixTimestampMillis(long millis)
		{
			// The UTC DateTime is converted implicitly, giving a zero offset.
			return UnixEpoch.AddMilliseconds(millis);
		}
	}
}
