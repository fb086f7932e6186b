using System;
using System.Globalization;

namespace PelsaVik.WindowsPresentation.Data
{
    /// <summary>
    /// Provides extensions for converters.
    /// </summary>
    public static class ConverterExtensions
    {
        /// <summary>
        /// Converts the current <see cref="string"/> instance to a double, with fallback values.
        /// Tries first using the given culture and then falls back on the en-US culture.
        /// </summary>
        /// <param name="parameter">The string to parse.</param>
        /// <param name="fallbackValue">Fallback to this value if the parse failes.</param>
        /// <param name="numberStyles">The <see cref="NumberStyles"/> definitions that identify the style elements that can be present in string.</param>
        /// <param name="culture">Culture info to use when parsing the string.</param>
        /// <returns>The equivalent double of the string. If the parameter is wrongly formatted the fallback value will be returned.</returns>
        public static double ToDouble(this string parameter, double fallbackValue, NumberStyles numberStyles, IFormatProvider culture)
        {
            // The given culture is tried first so local separators win over the en-US reading.
            if (double.TryParse(parameter, numberStyles, culture, out double d))
            {
                return d;
            }

            // An unparsable string in both cultures, including null, returns the fallback value.
            var cultureInfo = CultureInfo.CreateSpecificCulture("en-US");
            return double.TryParse(parameter, numberStyles, cultureInfo, out d) ? d : fallbackValue;
        }
    }
}
