namespace PelsaVik.Client.Common.Notifications
{
    /// <summary>
    /// A message in the notification list.
    /// </summary>
    public interface INotificationMessage
    {
        string Message { get; }

        NotificationType NotificationType { get; }
    }
}
