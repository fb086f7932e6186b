/*
 * Maps nulls, Visibility values, booleans, integers, collections and other objects to Visibility
 * or Boolean for WPF bindings. The converter parameter "reverse" inverts the result. Convert and
 * ConvertBack share one mapping, and any unhandled pairing returns the input unchanged.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;

namespace PelsaVik.Desktop.Auth.Converters
{
    public class ReversableBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the exact string "reverse" inverts, and a null parameter leaves the result
            // uninverted.
            return ConvertValue(value, targetType, ((string)parameter) == "reverse");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The same mapping serves both directions, because bool-to-Visibility and
            // Visibility-to-bool are mirror images of each other.
            return ConvertValue(value, targetType, ((string)parameter) == "reverse");
        }

        private object ConvertValue(object value, Type targetType, bool invert = false)
        {
            // Null counts as false: Collapsed or false, becoming Visible or true when inverted.
            if (value == null)
            {
                if (targetType == typeof(System.Windows.Visibility))
                {
                    return invert ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                else if (targetType == typeof(Boolean))
                {
                    return invert;
                }
            }
            else if (value is System.Windows.Visibility)
            {
                // Visibility to Visibility falls through to return the value unchanged, and the
                // inversion is ignored.
                if (targetType == typeof(System.Windows.Visibility))
                {
                    //pass through
                }
                else if (targetType == typeof(Boolean))
                {
                    // Visible without inversion gives (true == false) ? false : true, which is
                    // true, while Hidden and Collapsed give false. Inversion swaps the two
                    // results.
                    return ((System.Windows.Visibility)value == System.Windows.Visibility.Visible) == invert ? false : true;
                }
            }
            else if (value is Boolean)
            {
                if (targetType == typeof(System.Windows.Visibility))
                {
                    return ((Boolean)value != invert) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                else if (targetType == typeof(Boolean))
                {
                    return ((Boolean)value == invert) ? false : true;
                }
            }
            else if (value is Int32)
            {
                if (targetType == typeof(System.Windows.Visibility))
                {
                    // A positive count shows and zero or a negative count collapses. Integers
                    // bound to other target types come back unchanged.
                    return ((Int32)value > 0 != invert) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
            else if (value is IEnumerable)
            {
                //something that is of IEnumerable is probably some sort of collection.
                if (targetType == typeof(System.Windows.Visibility))
                {
                    // Only the first element is probed, so any non-empty collection shows.
                    // Inversion shows an empty collection and hides a non-empty one.
                    return ((value as IEnumerable).GetEnumerator().MoveNext() != invert) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                if (targetType == typeof(System.Windows.Visibility))
                {
                    // Any other non-null object counts as true.
                    return (!invert) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                else if (targetType == typeof(Boolean))
                {
                    return !invert;
                }
            }

            return value;
        }
    }
}
