using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;
using PelsaVik.WindowsPresentation.Threading;

namespace PelsaVik.Desktop.Common.Services.Implementation;

/// <summary>
/// Implements a toast notification service that manages the lifetime of toast messages.
/// </summary>
public abstract class ToastServiceBase : IToastService
{
    private readonly Lazy<IShell> _shellFactory;
    private readonly object _padlock = new();
    private readonly Queue<ToastContext> _toasts = new();
    private ToastControl _control;
    private ToastContext _activeToastContext;

    /// <summary>
    /// Initializes a new instance of the <see cref="ToastServiceBase"/> class.
    /// </summary>
    protected ToastServiceBase(Lazy<IShell> shellFactory)
    {
        _shellFactory = shellFactory;
    }

    /// <summary>
    /// Shows the specified toast notification asynchronously.
    /// </summary>
    /// <param name="toast">
    /// The toast notification.
    /// </param>
    /// <returns>
    /// A task that represents the operation.
    /// </returns>
    public Task Show(IToast toast)
    {
        // The control is looked up lazily and the Closed handler is attached only once, when it is
        // first found.
        if (_control == null)
        {
            _control = FindToastControl();
            if (_control != null)
            {
                _control.Closed += OnToasterClosed;
            }
        }

        if (_control == null)
        {
            // With no toast control in the shell view, the toast is dropped and an already
            // completed task is returned.
            return Task.FromResult(0);
        }

        var context = new ToastContext(_control, toast);

        // Read under the lock, so only one caller can take the show path.
        var showNow = false;
        lock (_padlock)
        {
            if (IsShowingToast)
            {
                // A repeat of the visible toast is folded into its counter instead of queued.
                // Count starts at 0 meaning a single toast, so the first repeat jumps it to 2: one
                // call showing, two after one duplicate.
                if (_activeToastContext.Toast.SignatureHash.Equals(toast.SignatureHash))
                {
                    if (_activeToastContext.Toast.Count == 0)
                    {
                        _activeToastContext.Toast.Count++;
                        // Forces a relayout so the control can show the counter that has just
                        // appeared.
                        _control.Dispatcher.InvokeAsync(() =>
                        {
                            _control.UpdateLayout();
                            _control.InvalidateMeasure();
                        });
                    }
                    _activeToastContext.Toast.Count++;
                    // The handle of the visible toast is returned, so it completes when that toast
                    // completes.
                    return _activeToastContext.Handle;
                }

                // The same folding applies to a queued duplicate; no relayout is needed because it
                // is not yet displayed.
                var queuedToast = _toasts.FirstOrDefault(t => t.Toast.SignatureHash.Equals(toast.SignatureHash));
                if (queuedToast != null)
                {
                    if (queuedToast.Toast.Count == 0)
                    {
                        queuedToast.Toast.Count++;
                    }
                    queuedToast.Toast.Count++;
                    return queuedToast.Handle;
                }

                _toasts.Enqueue(context);
            }
            else
            {
                _activeToastContext = context;
                IsShowingToast = true;
                showNow = true;
            }
        }

        // Shown outside the lock so UI-thread dispatch cannot block other callers holding it.
        if (showNow)
        {
            context.Show();
        }

        return context.Handle;
    }

    /// <summary>
    /// Clears all toast notifications.
    /// </summary>
    public void Clear()
    {
        ToastContext[] dropped;
        lock (_padlock)
        {
            // Only pending toasts are dropped; the one on screen stays until it closes.
            dropped = _toasts.ToArray();
            _toasts.Clear();
        }

        // Handles of dropped toasts are completed outside the lock, because continuations may run
        // inline and call Show again.
        foreach (var context in dropped)
        {
            context.Release();
        }
    }

    /// <summary>
    /// Gets a value indicating whether the service is currently showing a toast.
    /// </summary>
    public bool IsShowingToast { get; private set; }

    private void OnToasterClosed(object sender, EventArgs e)
    {
        KickQueue();
    }

    private void KickQueue()
    {
        lock (_padlock)
        {
            if (_toasts.Count < 1)
            {
                // The flag is reset only when the queue is empty, so the next Show displays
                // immediately.
                IsShowingToast = false;
                return;
            }

            _activeToastContext = _toasts.Dequeue();
        }

        _activeToastContext.Show();
    }

    private ToastControl FindToastControl()
    {
        var view = _shellFactory.Value.GetView() as FrameworkElement;
        if (view == null)
        {
            throw new InvalidOperationException("Shell is not of the expected FrameworkElement type.");
        }

        // The visual tree is searched on the view's dispatcher, so the lookup is valid from any
        // calling thread.
        return view.Dispatcher.Invoke(() => TreeHelper.FirstOrDefault<ToastControl>(view, true));
    }

    /// <summary>
    /// Represents the context for a specific toast.
    /// </summary>
    private class ToastContext
    {
        private readonly ToastControl _toaster;
        private readonly TaskCompletionSource<bool> _tcs;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToastContext"/> class.
        /// </summary>
        /// <param name="toaster">The container for the toast that manages layout.</param>
        /// <param name="toast">The specific toast to show.</param>
        public ToastContext(ToastControl toaster, IToast toast)
        {
            _toaster = toaster;
            Toast = toast;
            _tcs = new TaskCompletionSource<bool>();
        }

        public Task Handle => _tcs.Task;

        public void Release()
        {
            _tcs.TrySetResult(false);
        }

        public IToast Toast { get; }

        public void Show()
        {
            ThreadExtensions.InvokeOnUIThread(() =>
            {
                var content = Toast.BindToView(false);
                if (content == null)
                {
                    throw new InvalidOperationException("A view is required to build a toast notification. Check that the view for the given view model can be located.");
                }

                EventHandler handler = null;
                handler = (a, b) =>
                {
                    // The handler unsubscribes itself so a toast raising Completed again cannot
                    // complete or close twice.
                    Toast.Completed -= handler;
                    _tcs.TrySetResult(true);
                    // Closing the control raises Closed, which advances the queue to the next
                    // toast.
                    _toaster?.Dispatcher.Invoke(() => _toaster.Close());
                };

                Toast.Completed += handler;

                _toaster?.Dispatcher.Invoke(() =>
                {
                    Toast.OnActivated();
                    _toaster.Content = content;
                });
            }, DispatcherPriority.Normal);
        }
    }
}
