/*
 * Tests NotificationServiceBase and NotificationViewModel using a toast service that records shown
 * toasts and counts clears, plus a fixed completion message. Messages are put straight into the
 * service's Notifications list, as the test's own comment explains. The checks cover removing one
 * message, clearing all messages along with pending toasts, visibility events raised only on a
 * real change, and the list view model showing existing messages newest first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;
using PelsaVik.Desktop.Common.ViewModels;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    /// <summary>
    /// 006's notification list.
    /// </summary>
    public class DesktopCommonNotificationTests
    {
        private class RecordingToastService : IToastService
        {
            public List<IToast> Shown { get; } = new List<IToast>();

            /// <summary>
            /// Counts Clear calls, so the test can see that ClearMessages also cleared the pending
            /// toasts.
            /// </summary>
            public int Clears { get; private set; }

            public Task Show(IToast toast)
            {
                Shown.Add(toast);
                return Task.CompletedTask;
            }

            public void Clear() => Clears++;
        }

        private class CompletionMessage : INotificationMessage
        {
            public string Message => "Upload finished";

            public NotificationType NotificationType => NotificationType.Completed;
        }

        /// <summary>
        /// AddMessage wraps error and info messages in their view models, which hold WPF types, so
        /// it can't run here; the list is filled as AddMessage fills it.
        /// </summary>
        [Fact]
        public void NotificationService_removes_clears_with_the_pending_toasts_and_raises_visibility_changes()
        {
            var toasts = new RecordingToastService();
            var service = new NotificationServiceBase(toasts);
            var visibility = new List<bool>();
            service.RequestedVisibilityChanged += (s, e) => visibility.Add(e.Show);
            var done = new CompletionMessage();
            service.Notifications.Add(done);
            service.Notifications.Add(new CompletionMessage());

            // Both messages are equal in content, so removal must go by reference: only done
            // leaves, and the other stays.
            service.RemoveMessage(done);
            Assert.DoesNotContain(done, service.Notifications);
            Assert.Single(service.Notifications);
            service.ClearMessages();
            Assert.Empty(service.Notifications);
            // Exactly one toast clear accompanies clearing the list.
            Assert.Equal(1, toasts.Clears);

            service.ShowNotifications();
            // Showing twice raises only one event, so the recorded visibility is true then false,
            // not true, true, false.
            service.ShowNotifications();
            Assert.True(service.IsShowingNotifications);
            service.HideNotifications();
            Assert.Equal(new[] { true, false }, visibility);
            Assert.False(service.IsShowingNotifications);
        }

        [Fact]
        public void The_notification_list_shows_the_notifications_held_before_it_was_created()
        {
            var service = new NotificationServiceBase(new RecordingToastService());
            var older = new CompletionMessage();
            var newer = new CompletionMessage();
            service.Notifications.Add(older);
            service.Notifications.Add(newer);

            // The view model lists the two messages in reverse order of addition, newer first.
            Assert.Equal(new INotificationMessage[] { newer, older }, new NotificationViewModel(service).Items);
        }
    }
}
