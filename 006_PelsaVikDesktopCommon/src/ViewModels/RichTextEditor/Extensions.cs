using System;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.ViewModels.RichTextEditor
{
    /// <summary>
    /// Extensions - Color to brush extensions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Converts brush to color.
        /// </summary>
        /// <param name="brush">The brush.</param>
        /// <returns></returns>
        public static Color? AsColor(this Brush brush)
        {
            // Only solid brushes give a colour. Gradient or image brushes, and null, give null.
            return (brush as SolidColorBrush)?.Color;
        }

        /// <summary>
        /// Converts color to brush.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        public static Brush AsBrush(this Color color)
        {
            // A new brush is created on every call.
            return new SolidColorBrush(color);
        }

        /// <summary>
        /// Calls an action of passed if variable is not null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="nullable">The nullable.</param>
        /// <param name="act">The action.</param>
        public static void NotNull<T>(this T? nullable, Action<T> act) where T : struct
        {
            // The action runs only when a value is present. Otherwise nothing happens.
            if (nullable.HasValue)
            {
                act(nullable.Value);
            }
        }

        /// <summary>
        /// Checks for non null.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The object.</param>
        /// <param name="act">The act.</param>
        public static void NotNull<T>(this T obj, Action<T> act) where T : class
        {
            // The action runs only when obj is not null. Otherwise nothing happens.
            if (obj != null)
            {
                act(obj);
            }
        }
    }
}
