using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Enumerations;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.Desktop.Common.ViewModels.Toast;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    /// <summary>
    /// A notification service implementation that is responsible for managing notification messages
    /// </summary>
    public class NotificationServiceBase : INotificationService
    {
        private readonly IToastService _toastService;
        private bool _isShowingNotifications;

        /// <summary>
        /// Notification messages currently being shown
        /// </summary>
        public ObservableCollection<INotificationMessage> Notifications { get; } = new BindableCollection<INotificationMessage>();

        /// <summary>
        /// Initializes a new instance of <see cref="NotificationServiceBase"/> class.
        /// </summary>
        /// <param name="toastService">The toast service.</param>
        public NotificationServiceBase(IToastService toastService)
        {
            _toastService = toastService;
        }

        /// <summary>
        /// Raised when the service requests visibility of the notification list to be changed
        /// </summary>
        public event EventHandler<VisibilityEventArgs> RequestedVisibilityChanged;

        /// <summary>
        /// Add a notification message for display
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="showToast">if set to <c>true</c> [show toast].</param>
        public virtual void AddMessage(INotificationMessage message, bool showToast = true)
        {
            // Error and info messages are wrapped in their view models before they are stored, so
            // the list only holds displayable items. Other message types are stored unchanged.
            message = ConvertMessageToViewModel(message);
            Notifications.Add(message);
            if (showToast)
            {
                // The toast text comes from the wrapped message, so an error shows its
                // ErrorMessageTitle and not its full Message.
                _toastService.Show(new InformationToastViewModel(ToastTypeFor(message.NotificationType), ToastMessageFor(message)));
            }
        }

        /// <summary>
        /// Adds the message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="toast">The toast.</param>
        public virtual void AddMessage(INotificationMessage message, IToast toast)
        {
            message = ConvertMessageToViewModel(message);
            Notifications.Add(message);
            // The caller-supplied toast is shown as given, and it does not need to match the
            // stored message.
            _toastService.Show(toast);
        }

        private INotificationMessage ConvertMessageToViewModel(INotificationMessage message)
        {
            INotificationMessage retval = message;
            if (message is ErrorNotificationMessage errorNotificationMessage)
            {
                retval = new ErrorNotificationViewModel(errorNotificationMessage);
            }
            else if (message is InfoNotificationMessage infoNotificationMessage)
            {
                retval = new InfoNotificationViewModel(infoNotificationMessage);
            }
            return retval;
        }

        private ToastType ToastTypeFor(NotificationType notificationType)
        {
            switch (notificationType)
            {
                case NotificationType.Error:
                    return ToastType.Error;
                case NotificationType.Completed:
                    return ToastType.Completed;
                default:
                    // Any notification type other than Error or Completed is shown as a Status
                    // toast.
                    return ToastType.Status;
            }
        }

        private string ToastMessageFor(INotificationMessage message)
        {
            var errorMessage = message as ErrorNotificationViewModel;
            if (errorMessage != null)
            {
                return errorMessage.ErrorMessageTitle;
            }
            return message.Message;
        }

        /// <summary>
        /// Removes the message.
        /// </summary>
        /// <param name="message">The message.</param>
        public void RemoveMessage(INotificationMessage message)
        {
            // This removes the message only from the list. A toast that is already shown stays.
            Notifications.Remove(message);
        }

        /// <summary>
        /// Clear all the messages from the list
        /// </summary>
        public void ClearMessages()
        {
            Notifications.Clear();
            // Clearing the list also clears any toasts still on screen.
            _toastService.Clear();
        }
        
        /// <summary>
        /// Request to show the notification list
        /// </summary>
        public void ShowNotifications()
        {
            IsShowingNotifications = true;
        }
        
        /// <summary>
        /// Request to hide the notification list
        /// </summary>
        public void HideNotifications()
        {
            IsShowingNotifications = false;
        }
        
        /// <summary>
        /// Property to determine if the notification list is showing
        /// </summary>
        public bool IsShowingNotifications
        {
            get { return _isShowingNotifications; }
            private set
            {
                // The event is raised only on a real change, so repeated show or hide requests do
                // nothing.
                if (_isShowingNotifications == value)
                {
                    return;
                }
                
                _isShowingNotifications = value;
                OnRequestedVisibilityChanged(new VisibilityEventArgs(value));
            }
        }
        
        /// <summary>
        /// Raises the <see cref="E:RequestedVisibilityChanged" /> event.
        /// </summary>
        /// <param name="e">The <see cref="VisibilityEventArgs"/> instance containing the event data.</param>
        protected virtual void OnRequestedVisibilityChanged(VisibilityEventArgs e)
        {
            RequestedVisibilityChanged?.Invoke(this, e);
        }
    }
}
