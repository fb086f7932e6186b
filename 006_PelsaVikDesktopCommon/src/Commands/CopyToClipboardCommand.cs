/*
 * Implements ICommand for copying text: CanExecute accepts any parameter whose ToString is
 * non-empty, and Execute copies that string.
 */
using System.Windows;
using System.Windows.Input;
using PelsaVik.Client.Common.Notifications;

namespace PelsaVik.Desktop.Common.Commands
{
    /// <summary>
    /// Copies its parameter's text to the clipboard; a failure (the clipboard held by another
    /// program) is reported to the notification service.
    /// </summary>
    public class CopyToClipboardCommand : ICommand
    {
        private readonly INotificationService _notificationService;

        public CopyToClipboardCommand(INotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        public event EventHandler CanExecuteChanged
        {
            // WPF re-queries CanExecute whenever CommandManager suggests it, such as after user
            // input.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter)
        {
            // Null, or an object whose ToString is empty, disables the command; an int 42 copies
            // as "42".
            return !string.IsNullOrEmpty(parameter?.ToString());
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            try
            {
                Clipboard.SetText(parameter.ToString());
            }
            catch (Exception e)
            {
                // With no notification service, the error is swallowed.
                _notificationService?.AddMessage(new ErrorNotificationMessage(e));
            }
        }
    }
}
