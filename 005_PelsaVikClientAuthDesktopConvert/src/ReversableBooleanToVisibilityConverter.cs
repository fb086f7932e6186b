/*
 * Maps bound values to either Visibility or bool so a WPF binding can show or hide an element,
 * with the string parameter "reverse" flipping every result. Convert and ConvertBack share one
 * private mapping. In it, null counts as false, while bool, int and collections count as true when
 * true, positive or non-empty. Any other object counts as true.
 */
namespace PelsaVik.Client.Auth.Desktop.Converters
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class ReversableBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact string "reverse" inverts; a null parameter leaves the mapping as is.
            return this.ConvertValue(value, targetType, (string)parameter == "reverse");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The same mapping serves the way back because flipping by invert undoes itself, so
            // true becomes Visible and Visible becomes true again.
            return this.ConvertValue(value, targetType, (string)parameter == "reverse");
        }

        private object ConvertValue(object value, Type targetType, bool invert = false)
        {
            if (value == null)
            {
                if (targetType == typeof(Visibility))
                {
                    return invert ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (targetType == typeof(bool))
                {
                    return invert;
                }
            }
            else if (value is Visibility)
            {
                if (targetType == typeof(bool))
                {
                    // Hidden counts as not visible, like Collapsed; with "reverse", Visible gives
                    // false.
                    return !((Visibility)value == Visibility.Visible == invert);
                }
            }
            else if (value is bool)
            {
                if (targetType == typeof(Visibility))
                {
                    return (bool)value != invert ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (targetType == typeof(bool))
                {
                    return !((bool)value == invert);
                }
            }
            else if (value is int)
            {
                if (targetType == typeof(Visibility))
                {
                    // For example, 0 with "reverse" gives false != true, so Visible.
                    return (int)value > 0 != invert ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else if (value is IEnumerable)
            {
                if (targetType == typeof(Visibility))
                {
                    // Only the first element is asked for; strings also land here, so an empty
                    // string gives Collapsed.
                    return (value as IEnumerable).GetEnumerator().MoveNext() != invert
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            }
            else
            {
                if (targetType == typeof(Visibility))
                {
                    return !invert ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (targetType == typeof(bool))
                {
                    return !invert;
                }
            }

            // Target types not handled above return the value unchanged, for example a Visibility
            // bound to Visibility.
            return value;
        }
    }
}
