/*
 * Backs a progress dialog that can show a determinate or indeterminate bar and may allow
 * cancelling. The owner updates Progress or Message while the work runs and calls Complete to
 * close it normally. Cancel closes it as canceled only when a cancel text was given at
 * construction.
 */
using System.Windows;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public class LoadingDialogViewModel : DialogBase
    {
        public LoadingDialogViewModel(string caption, string message) : this(caption, message, string.Empty)
        {
        }

        /// <summary>
        /// AllowCancel is derived only here. A null or empty cancel text disables Cancel, and later
        /// CancelText changes leave AllowCancel as it is.
        /// </summary>
        public LoadingDialogViewModel(string caption, string message, string cancelText)
        {
            _caption = caption;
            _message = message;
            _cancelText = cancelText;
            AllowCancel = !string.IsNullOrEmpty(cancelText);
        }

        private string _caption;
        private string _cancelText;
        private bool _allowCancel;
        private DialogIcon _dialogIcon;
        private string _message;
        private bool _isIndeterminate = true;
        /// <summary>
        /// The value -1, together with IsIndeterminate true, means no known progress yet.
        /// </summary>
        private int _progress = -1;

        public string Caption
        {
            get => _caption;
            set
            {
                if (value == _caption) return;
                _caption = value;
                NotifyOfPropertyChange(() => Caption);
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (value == _message) return;
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public DialogIcon DialogIcon
        {
            get => _dialogIcon;
            set
            {
                if (value == _dialogIcon) return;
                _dialogIcon = value;
                NotifyOfPropertyChange(() => DialogIcon);
                // ProgressVisibility depends on the icon, so its binding is refreshed as well.
                NotifyOfPropertyChange(() => ProgressVisibility);
            }
        }

        public string CancelText
        {
            get => _cancelText;
            set
            {
                if (value == _cancelText) return;
                _cancelText = value;
                NotifyOfPropertyChange(() => CancelText);
            }
        }

        public bool AllowCancel
        {
            get => _allowCancel;
            set
            {
                if (value == _allowCancel) return;
                _allowCancel = value;
                NotifyOfPropertyChange(() => AllowCancel);
            }
        }

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            private set
            {
                if (value == _isIndeterminate) return;
                _isIndeterminate = value;
                NotifyOfPropertyChange(() => IsIndeterminate);
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                // Values above 100 are clamped, and any negative value switches to indeterminate
                // mode. For example, 150 stores 100 with a determinate bar, and -5 stores -5 with
                // an indeterminate one. The equality check runs before clamping, so setting 150
                // after 100 still raises a change.
                if (value == _progress) return;
                if (value > 100) value = 100;
                IsIndeterminate = value < 0;
                _progress = value;
                NotifyOfPropertyChange(() => Progress);
            }
        }

        /// <summary>
        /// The bar shows only when the icon is None; choosing any other icon hides it.
        /// </summary>
        public Visibility ProgressVisibility => DialogIcon == DialogIcon.None ? Visibility.Visible : Visibility.Collapsed;


        public void Cancel()
        {
            if (AllowCancel)
            {
                Close(cancel: true);
            }
        }

        public void Complete()
        {
            Close();
        }

        /// <summary>
        /// Closing the window is treated as Cancel, so it does nothing when cancelling is not
        /// allowed.
        /// </summary>
        public void CloseDialog()
        {
            Cancel();
        }
    }
}
