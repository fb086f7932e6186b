/*
 * Mirrors the notification service's message collection into a conductor whose items are all
 * active, newest first. It also keeps an expanded flag in step with the service's shown state. The
 * constructor copies existing messages before subscribing to collection changes. From then on,
 * Add, Remove and Reset changes are replayed onto Items, and closing an item removes it from the
 * service. Visibility flows both ways: setting IsExpanded tells the service to show or hide, and
 * the service's visibility request sets IsExpanded.
 */
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public class NotificationViewModel : Conductor<INotificationMessage>.Collection.AllActive
    {
        private readonly INotificationService _notificationService;
        private bool _isExpanded;

        public NotificationViewModel(INotificationService notificationService)
        {
            _notificationService = notificationService;
            _notificationService.RequestedVisibilityChanged += OnRequestedVisibilityChanged;
            foreach (var existingItem in _notificationService.Notifications)
            {
                AddMessage(existingItem as INotificationMessage);
            }
            _notificationService.Notifications.CollectionChanged += OnNotificationsChanged;
            // Because the flag starts false, a service that is already showing notifications gets
            // ShowNotifications called again here.
            IsExpanded = notificationService.IsShowingNotifications;
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // The equality guard stops a loop if the service raises its visibility request in
                // response to Show or Hide.
                if (value == _isExpanded) return;
                _isExpanded = value;
                if (value)
                {
                    _notificationService.ShowNotifications();
                }
                else
                {
                    _notificationService.HideNotifications();
                }
                NotifyOfPropertyChange(() => IsExpanded);
            }
        }

        private void OnNotificationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are mirrored; a Replace or Move change leaves Items as
            // they were.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in e.NewItems)
                    {
                        AddMessage(newItem as INotificationMessage);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems)
                    {
                        RemoveMessage(oldItem as INotificationMessage);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Items.Clear();
                    break;
            }
        }

        private void RemoveMessage(INotificationMessage? notificationMessage)
        {
            if (notificationMessage == null) return;
            Items.Remove(notificationMessage);
        }

        private void AddMessage(INotificationMessage? notificationMessage)
        {
            if (notificationMessage == null) return;
            // Inserting at index 0 keeps the newest message at the top. Items that are not
            // INotificationMessage arrive here as null and are skipped.
            Items.Insert(0, notificationMessage);
        }

        public override async Task DeactivateItemAsync(INotificationMessage item, bool close, CancellationToken cancellationToken = default)
        {
            await base.DeactivateItemAsync(item, close, cancellationToken);
            // Only a close, not a plain deactivation, removes the message from the service.
            if (close)
            {
                _notificationService.RemoveMessage(item);
            }
        }

        private void OnRequestedVisibilityChanged(object sender, VisibilityEventArgs e)
        {
            IsExpanded = e.Show;
        }

        public void RemoveAll()
        {
            _notificationService.ClearMessages();
            IsExpanded = false;
        }

        public void Close()
        {
            IsExpanded = false;
        }
    }
}
