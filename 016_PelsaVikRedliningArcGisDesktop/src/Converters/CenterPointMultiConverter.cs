/*
 * Turns a pair of boxed doubles, width then height, into the centre Point of that size for one-way
 * WPF multi-bindings; for example 200 and 100 give Point(100, 50). The values are unboxed with a
 * direct cast, so any non-double entry throws an InvalidCastException, and entries after the
 * second are ignored.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PelsaVik.Redlining.ArcGisDesktop.Converters
{
    public class CenterPointMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
                throw new ArgumentException("HalfValueConverter expects 2 double values to be passed in this order -> totalWidth, totalHeight", "values");

            double width = (double)values[0];
            double height = (double)values[1];

            return new Point(width/2, height/2);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
