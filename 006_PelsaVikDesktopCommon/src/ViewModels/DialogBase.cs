using System;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.ViewModels
{
    public abstract class DialogBase : PropertyChangedBase, IDialog
    {
        /// <summary>
        /// Was the dialog canceled (or closed without confirming)
        /// </summary>
        public bool Canceled { get; protected set; }

        /// <summary>
        /// Explicit implementation keeps IsClosed off the public surface that views bind to.
        /// </summary>
        bool IDialog.IsClosed { get; set; }

        public event EventHandler? Closed;

        protected virtual void OnClosed()
        {
            ((IDialog)this).IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cancel or close the dialog
        /// </summary>
        /// <param name="cancel"></param>
        public virtual void Close(bool cancel = false)
        {
            // Close() with no argument sets Canceled back to false, overwriting an earlier cancel.
            Canceled = cancel;
            OnClosed();
        }
    }
}
