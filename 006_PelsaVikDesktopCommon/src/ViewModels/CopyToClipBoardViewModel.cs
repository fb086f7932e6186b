/*
 * Exposes a copy command as a Caliburn action pair. CopyToClipBoard copies whatever the supplied
 * delegate returns at that moment, and CanCopyToClipBoard asks the command whether that text can
 * be copied.
 */
using System;
using System.Windows.Input;
using Caliburn.Micro;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Commands;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public class CopyToClipBoardViewModel : PropertyChangedBase
    {
        private readonly Func<string> _toCopy;

        public CopyToClipBoardViewModel(INotificationService service, Func<string> toCopy)
        {
            this._toCopy = toCopy;
            CopyToClipboard = new CopyToClipboardCommand(service);
        }
        public ICommand CopyToClipboard { get; }

        public bool CanCopyToClipBoard
        {
            get
            {
                return CopyToClipboard.CanExecute(_toCopy.Invoke());
            }
        }

        public void CopyToClipBoard()
        {
            CopyToClipboard.Execute(_toCopy.Invoke());
        }

        /// <summary>
        /// The guard is re-read only when notified, so call this whenever the delegate's result may
        /// have changed.
        /// </summary>
        public void UpdateState()
        {
            NotifyOfPropertyChange(() => CanCopyToClipBoard);
        }
    }
}
