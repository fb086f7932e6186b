using System;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using Xunit;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// Notifications wait until the application is ready. Showing them (006's
    /// NotificationServiceBase.AddMessage, also for the replay on ready) names 006's
    /// ErrorNotificationViewModel, which holds WPF types, so only the waiting runs here.
    /// </summary>
    public class NotificationTests
    {
        private sealed class Ready : IApplicationReady
        {
            public event EventHandler<EventArgs> ApplicationIsReady { add { } remove { } }
        }

        private sealed class CompletionMessage : INotificationMessage
        {
            public string Message => "Plugin installed";

            public NotificationType NotificationType => NotificationType.Completed;
        }

        [Fact]
        public void Messages_wait_until_the_application_is_ready()
        {
            var ready = new Ready();
            var (toasts, shown) = Fake<IToastService>.Create();
            var notifications = new NotificationService(toasts, ready);
            var message = new CompletionMessage();

            notifications.AddMessage(message, showToast: true);
            Assert.Empty(notifications.Notifications);
            Assert.Empty(shown.Calls);
        }
    }
}
