/*
 * Sorts a DateTimeOffset into a localized group label by comparing the value, in local time, with
 * boundaries counted back from the start of today. Example with today as Wednesday: any time today
 * or later gives Today, and Tuesday gives Yesterday. Two to six days back give the weekday name in
 * the binding culture, such as "Monday". Seven to thirteen days back give AWeekAgo, fourteen to
 * twenty give TwoWeeksAgo, and anything earlier gives Older.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using PelsaVik.Redlining.ArcGisDesktop.Properties;

namespace PelsaVik.Redlining.ArcGisDesktop.Converters
{
    class HumanizedTimeGroupValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct unboxing cast: null or any other type throws here.
            var dateYmd = ((DateTimeOffset)value).ToLocalTime();

            // Normalize the parts for easier comparison
            var now = DateTimeOffset.UtcNow.ToLocalTime();
            var nowTime = new TimeSpan(now.Hour, now.Minute, now.Second);
            // Takes away the current hour, minute and second, which leaves roughly local midnight
            // of today as the base for every boundary.
            var nowDateYmd = now.Subtract(nowTime);
            var yesterdayDateYmd = nowDateYmd.AddDays(-1);
            var lastWeekDateYmd = nowDateYmd.AddDays(-6);
            var twoWeeksAgoDateYmd = nowDateYmd.AddDays(-13);
            var threeWeeksAgoDateYmd = nowDateYmd.AddDays(-20);

            if (dateYmd >= nowDateYmd)
            {
                return Resources.Today;
            }
            else if (dateYmd < nowDateYmd && dateYmd >= yesterdayDateYmd)
            {
                return Resources.Yesterday;
            }
            else if (dateYmd < yesterdayDateYmd && dateYmd >= lastWeekDateYmd)
            {
                return dateYmd.ToString("dddd", culture);
            }
            else if (dateYmd < lastWeekDateYmd && dateYmd >= twoWeeksAgoDateYmd)
            {
                return Resources.AWeekAgo;
            }
            else if (dateYmd < twoWeeksAgoDateYmd && dateYmd >= threeWeeksAgoDateYmd)
            {
                return Resources.TwoWeeksAgo;
            }
            else
            {
                return Resources.Older;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
