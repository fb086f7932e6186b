/*
 * Carries an error into the notification list: its text, the exception, and the calling member's
 * name, which the compiler fills in when the caller leaves it out. The type is fixed to Error.
 */
using System;
using System.Runtime.CompilerServices;

namespace PelsaVik.Client.Common.Notifications
{
    /// <summary>
    /// An error message with the exception behind it and the member it came from.
    /// </summary>
    public class ErrorNotificationMessage : INotificationMessage
    {
        public ErrorNotificationMessage(string message, Exception exception, [CallerMemberName] string propertyName = null)
        {
            Message = message;
            Exception = exception;
            PropertyName = propertyName;
        }

        /// <summary>
        /// Uses the exception's own message as the text, so a null exception throws here.
        /// </summary>
        public ErrorNotificationMessage(Exception exception, [CallerMemberName] string propertyName = null)
            : this(exception.Message, exception, propertyName)
        {
        }

        public string Message { get; }

        public Exception Exception { get; }

        public string PropertyName { get; }

        public NotificationType NotificationType => NotificationType.Error;
    }
}
