using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.Extensions
{
    public static class NotificationExtensions
    {
        /// <summary>
        /// Sets a backing field, triggering a PropertyChange notification if it was modified.
        /// </summary>
        /// <typeparam name="T">The type of the backing field and the value.</typeparam>
        /// <param name="field">The backing field that contains the value.</param>
        /// <param name="value">The new value.</param>
        /// <param name="propertyName">The name of the property responsible for the backing field.</param>
        /// <returns>True if the field was changed, false otherwise.</returns>
        /// <example>
        /// <code>
        /// public string FirstName
        /// {
        ///     get { return firstName; }
        ///     set { Set(ref firstName, value); }
        /// }
        /// </code>
        /// </example>
        public static bool Set<T>(this PropertyChangedBase propertyChanged, ref T field, T value, [CallerMemberName]string propertyName = null)
        {
            // Equal values raise no change notification, so assigning the same value repeatedly
            // does not refresh bindings.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            // The field is written before notifying so handlers reading the property see the new
            // value.
            propertyChanged.NotifyOfPropertyChange(propertyName);
            return true;
        }
    }
}
