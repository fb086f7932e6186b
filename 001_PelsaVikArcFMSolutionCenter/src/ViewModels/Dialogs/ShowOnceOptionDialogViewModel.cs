using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Dialogs
{
    /// <summary>
    /// View model for a simple modal dialog that displays a message with a dismiss button 
    /// and a toggle to permanently ignore this warning dialog.
    /// </summary>
    /// <remarks>This dialog just returns the OK result to the callback.</remarks>
    public class ShowOnceOptionDialogViewModel : DialogBase
    {
        private string _caption;
        private string _confirmText;
        private string _message;
        /// <summary>
        /// Starts false. It is the only state that varies between closes, because every close path
        /// gives the same result.
        /// </summary>
        private bool _isPermanentlyDismissed;
        /// <summary>
        /// Stays Information unless the caller sets another icon.
        /// </summary>
        private DialogIcon _dialogIcon = DialogIcon.Information;

        public ShowOnceOptionDialogViewModel(string caption, string message, string confirmText)
        {
            _caption = caption;
            _message = message;
            _confirmText = confirmText;
        }

        public string Caption
        {
            get { return _caption; }
            set { Set(ref _caption, value); }
        }

        public string Message
        {
            get { return _message; }
            set { Set(ref _message, value); }
        }

        public string ConfirmText
        {
            get { return _confirmText; }
            set { Set(ref _confirmText, value); }
        }

        public DialogIcon DialogIcon
        {
            get { return _dialogIcon; }
            set { Set(ref _dialogIcon, value); }
        }

        public bool IsPermanentlyDismissed
        {
            get { return _isPermanentlyDismissed; }
            set { Set(ref _isPermanentlyDismissed, value); }
        }

        public void Confirm()
        {
            Close(false);
        }

        /// <inheritdoc />
        public void CloseDialog()
        {
            // Closing the window goes through Confirm, so every close returns the same result, as
            // the remarks require. The checkbox state is kept either way.
            Confirm();
        }
    }
}
