/*
 * Keeps a notification badge in step with a notification service. It exposes the count, an
 * emptiness flag and the most severe type present, and toggles the notification panel. Each change
 * to the service's Notifications collection re-raises all three derived properties.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.Desktop.Common.ViewModels.Notifications
{
    public class AlertHeaderViewModel : PropertyChangedBase
    {
        private readonly INotificationService _notificationService;
        /// <summary>
        /// The flag colour comes from the SE_MediumGrayColor application resource, with a fixed RGB
        /// colour when that resource is missing. The resource must be a Color for the cast to
        /// succeed, and Application.Current must exist at construction.
        /// </summary>
        private Brush _flagBrush = new SolidColorBrush((Color) (Application.Current.TryFindResource("SE_MediumGrayColor") ?? Color.FromRgb(170, 0, 0)));

        public AlertHeaderViewModel(INotificationService notificationService)
        {
            _notificationService = notificationService;
            _notificationService.Notifications.CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            NotifyOfPropertyChange(() => Count);
            NotifyOfPropertyChange(() => IsNotEmpty);
            NotifyOfPropertyChange(() => MostSevereNotificationType);
        }

        public Brush FlagBrush
        {
            get => _flagBrush;
            set => Set(ref _flagBrush, value);
        }

        public void Show()
        {
            // Show toggles the panel: it hides it when it is open and opens it otherwise.
            if (_notificationService.IsShowingNotifications)
            {
                _notificationService.HideNotifications();
            }
            else
            {
                _notificationService.ShowNotifications();
            }
        }

        public int Count => _notificationService.Notifications.Count;

        public bool IsNotEmpty => _notificationService.Notifications.Any();

        /// <summary>
        /// Errors rank above information, and information ranks above anything else. For
        /// [Info(Completion), Info(Information)] the result is Information. Any other mix with no
        /// error or information item gives Completion. An empty list gives null.
        /// </summary>
        public NotificationType? MostSevereNotificationType
        {
            get
            {
                if (IsNotEmpty)
                {
                    // Both an ErrorNotificationViewModel and an info notification tagged Error
                    // count as errors.
                    if (_notificationService.Notifications.Any(x => x is ErrorNotificationViewModel || x is InfoNotificationViewModel { NotificationType: NotificationType.Error }))
                    {
                        return NotificationType.Error;
                    }

                    if (_notificationService.Notifications.Any(x => x is InfoNotificationViewModel { NotificationType: NotificationType.Information }))
                    {
                        return NotificationType.Information;
                    }
                    
                    return NotificationType.Completion;
                }

                return null;
            }
        }
    }
}
