/*
 * Halves a boxed double for one-way WPF bindings, for example 300.0 becomes 150.0; null throws an
 * ArgumentException and a non-double value fails the unboxing cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PelsaVik.Redlining.ArcGisDesktop.Converters
{
    public class HalfValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                throw new ArgumentException("HalfValueConverter expects a double value to be passed in", "value");

            return (double)value/2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
