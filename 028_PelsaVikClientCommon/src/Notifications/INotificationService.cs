using System;
using System.Collections.ObjectModel;

namespace PelsaVik.Client.Common.Notifications
{
    /// <summary>
    /// Keeps the application's notification messages and whether their list is shown.
    /// </summary>
    public interface INotificationService
    {
        ObservableCollection<INotificationMessage> Notifications { get; }

        bool IsShowingNotifications { get; }

        event EventHandler<VisibilityEventArgs> RequestedVisibilityChanged;

        void AddMessage(INotificationMessage message, bool fromUser = true);

        void RemoveMessage(INotificationMessage message);

        void ClearMessages();

        void ShowNotifications();

        void HideNotifications();
    }
}
