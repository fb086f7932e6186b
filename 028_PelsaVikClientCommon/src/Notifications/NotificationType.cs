/*
 * Kinds of notification message; ErrorNotificationMessage always reports Error.
 */
namespace PelsaVik.Client.Common.Notifications
{
    public enum NotificationType
    {
        Information,
        Warning,
        Error,
        Blocking,
        Completion,
        Completed
    }
}
