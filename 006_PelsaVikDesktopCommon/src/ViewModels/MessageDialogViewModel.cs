/*
 * Backs a single-button message dialog. Confirming and closing the window both close it with
 * Canceled false, so the caller never sees a cancel outcome.
 */
namespace PelsaVik.Desktop.Common.ViewModels
{
    public class MessageDialogViewModel : DialogBase
    {
        private string _caption;
        private string _confirmText;
        /// <summary>
        /// Defaults to the Ok icon unless the caller sets another.
        /// </summary>
        private DialogIcon _dialogIcon = DialogIcon.Ok;
        private string _message;

        public MessageDialogViewModel(string caption, string message, string confirmText)
        {
            _caption = caption;
            _message = message;
            _confirmText = confirmText;
        }

        public string Caption
        {
            get => _caption;
            set => Set(ref _caption, value);
        }

        public string Message
        {
            get => _message;
            set => Set(ref _message, value);
        }

        public string ConfirmText
        {
            get => _confirmText;
            set => Set(ref _confirmText, value);
        }

        public DialogIcon DialogIcon
        {
            get => _dialogIcon;
            set => Set(ref _dialogIcon, value);
        }

        public void Confirm()
        {
            Close();
        }

        /// <summary>
        /// Routes the window's close to Confirm rather than to a cancel.
        /// </summary>
        public void CloseDialog()
        {
            Confirm();
        }
    }
}
