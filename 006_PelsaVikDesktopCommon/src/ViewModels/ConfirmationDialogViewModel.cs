/*
 * Backs a confirmation dialog with a confirm button, an optional deny button and a cancel button.
 * The caller reads the result after Closed fires. Confirm gives Confirmed true and Deny gives
 * Confirmed false, both with Canceled false. Cancel and the window's own close set Canceled true
 * and leave Confirmed as it was.
 */
using System.Windows;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public class ConfirmationDialogViewModel : DialogBase
    {
        private string _caption;
        private string _confirmText;
        private string _denyText;
        private string _cancelText;
        /// <summary>
        /// Starts as Alert unless the caller sets another icon.
        /// </summary>
        private DialogIcon _dialogIcon = DialogIcon.Alert;
        private string _message;

        /// <summary>
        /// Leaves the deny text null, so ShowDeny is false and only the confirm and cancel buttons
        /// show.
        /// </summary>
        public ConfirmationDialogViewModel(string caption, string message, string confirmText, string cancelText)
        {
            _caption = caption;
            _message = message;
            _confirmText = confirmText;
            _cancelText = cancelText;
        }

        public ConfirmationDialogViewModel(string caption, string message, string confirmText, string denyText,
                                           string cancelText)
        {
            _caption = caption;
            _message = message;
            _confirmText = confirmText;
            _denyText = denyText;
            _cancelText = cancelText;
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

        public string DenyText
        {
            get => _denyText;
            set
            {
                // Set returns true only when the value really changed, and ShowDeny is computed
                // from it, so its binding is refreshed only then.
                if (Set(ref _denyText, value))
                {
                    NotifyOfPropertyChange(() => ShowDeny);
                }
            }
        }

        /// <summary>
        /// True for any non-empty deny text; a null or empty deny text hides the deny button.
        /// </summary>
        public bool ShowDeny
        {
            get
            {
                return !string.IsNullOrEmpty(DenyText);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            set => Set(ref _cancelText, value);
        }

        public bool Confirmed { get; set; }

        public DialogIcon DialogIcon
        {
            get => _dialogIcon;
            set => Set(ref _dialogIcon, value);
        }

        public void Confirm()
        {
            Confirmed = true;
            Close();
        }

        public void Deny()
        {
            Confirmed = false;
            Close();
        }

        public void Cancel()
        {
            Close(true);
        }

        /// <summary>
        /// Closing the window counts as a cancel, not as a deny.
        /// </summary>
        public void CloseDialog()
        {
            Cancel();
        }
    }
}
