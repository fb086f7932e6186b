/*
 * Holds one information-level notification whose text is fixed when it is made; its
 * NotificationType is always Information.
 */
using System;

namespace PelsaVik.Client.Common.Notifications
{
    /// <summary>
    /// An information message, stamped with the time it was made.
    /// </summary>
    public class InfoNotificationMessage : INotificationMessage
    {
        public InfoNotificationMessage(string message)
        {
            Message = message;
            // DateTime.Now is local time, so Timestamp shifts with the machine's time zone rather
            // than being UTC.
            Timestamp = DateTime.Now;
        }

        public string Message { get; }

        public string AdditionalInformation { get; } = string.Empty;

        public Action MessageAction { get; }

        public DateTime Timestamp { get; }

        public NotificationType NotificationType => NotificationType.Information;
    }
}
