/*
 * Adds log suppression and custom notification text to logging policy.
 */
namespace PelsaVik.Desktop.Common.Extensions
{
    public class NotificationOnErrorPolicy : LoggingOnErrorPolicy
    {
        public bool NoLog { get; set; }
        public string NotificationMessage { get; set; }
    }
}
