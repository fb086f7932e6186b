/*
 * Shows modal dialogs as adorners laid over a target view model's view, and shows common file
 * dialogs on the application dispatcher. Show<T> finds the target's adorner layer and waits while
 * another dialog is registered for the same target. It then records the layer in _adorners and has
 * DialogContext add the adorner on the view's dispatcher; the awaited task finishes when the
 * dialog view model raises Closed. Closing removes the entry, stamps a short back-to-back window
 * and releases one waiter through WaitOne/Set. A dialog shown for a target inside that window
 * skips its transition animation, and keyboard focus is captured before showing and restored after
 * closing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Win32;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    public abstract class DialogServiceBase : IDialogService
    {
        /// <summary>
        /// Length of the back-to-back window: a dialog opened for the same target less than 300 ms
        /// after the previous one closed is shown without animation.
        /// </summary>
        private const double BackToBackWindowInMilliseconds = 300;

        /// <summary>
        /// IsShowingDialog and IsAnyDialogActive test for a key here; an entry lives from just
        /// before a dialog is shown until its Show call finishes.
        /// </summary>
        private readonly Dictionary<IViewAware, AdornerLayer> _adorners = new Dictionary<IViewAware, AdornerLayer>();
        private readonly Lazy<IShell> _shellFactory;
        /// <summary>
        /// Holds, per target, the moment its back-to-back window expires, not the moment the dialog
        /// closed.
        /// </summary>
        private readonly ConcurrentDictionary<IViewAware, DateTime> _dialogTimestamps =
            new ConcurrentDictionary<IViewAware, DateTime>();

        /// <summary>
        /// _padlock guards _waiters and _signaled; _signaled stores at most one release that
        /// arrived while nobody was waiting, much like an auto-reset event.
        /// </summary>
        private readonly object _padlock = new object();
        private readonly Queue<TaskCompletionSource<object>> _waiters = new Queue<TaskCompletionSource<object>>();
        private bool _signaled;

        /// <summary>
        /// Resolved on first use, so the shell is only created once a dialog is shown without an
        /// explicit target.
        /// </summary>
        private IShell Shell => _shellFactory.Value;

        protected DialogServiceBase(Lazy<IShell> shellFactory)
        {
            _shellFactory = shellFactory;
        }
        
        public async Task<T> Show<T>(IViewAware targetViewModel, T dialog) where T : IDialog
        {
            var view = targetViewModel.GetView() as FrameworkElement;
            if (view == null)
                throw new InvalidOperationException("Could not obtain valid view from target view model.");

            // Item1 is the adorner layer and Item2 the adorned element that the dialog covers and
            // disables.
            var pair = TreeHelper.TryFindFirstAdornedChild(view);
            var layer = pair.Item1;
            if (layer == null)
                throw new InvalidOperationException("The target view does not have an adorner layer.");

            var added = false;
            try
            {
                var backToBack = false;
                if (IsShowingDialog(targetViewModel))
                {
                    //if we're showing a dialog, wait for it to be dismissed 
                    backToBack = true;
                    // The loop rechecks after each release because Set wakes the oldest waiter
                    // whatever target it waits for, so a woken caller can still find a dialog
                    // registered for its own target.
                    while (IsShowingDialog(targetViewModel))
                        await WaitOne();
                }
                else if (WasRecentlyShowingDialog(targetViewModel))
                {
                    //if there was a recent dialog recorded for the given target view,
                    //we want to fake the back to back scenario to avoid producing two animations
                    backToBack = true;
                }

                // Drops any release left by an earlier close that found no waiter, so callers
                // queued behind this dialog block until it closes.
                _signaled = false;
                _adorners.Add(targetViewModel, layer);
                added = true;
                var dialogContext = new DialogContext<T>(pair.Item2, dialog, pair.Item1, backToBack);
                // Invoke runs DialogContext.Show on the view's UI thread and hands back its task,
                // which is awaited here until the dialog closes.
                return await view.Dispatcher.Invoke(() => dialogContext.Show());
            }
            catch (TaskCanceledException)
            {
                // A dialog closed with Canceled set completes its task as canceled; that surfaces
                // here, and the dialog is returned instead of an exception.
                return dialog;
            }
            finally
            {
                // A failure before the entry was added, such as _adorners.Add rejecting a key
                // already present, leaves the other caller's entry and timestamp untouched.
                if (added)
                {
                    _adorners.Remove(targetViewModel);
                    // Runs on success, on cancel and on error once the entry was added, so every
                    // closed dialog opens a back-to-back window for its target and releases the
                    // next waiter.
                    UpdateRecentlyShownWindow(targetViewModel);
                    Set();
                }
            }
        }
        
        public Task<T> Show<T>(T dialog) where T : IDialog
        {
            // The shell view model is the target, so the dialog covers the shell's view.
            var targetViewModel = Shell;
            return Show(targetViewModel, dialog);
        }

                 
        public bool IsShowingDialog(IViewAware targetViewModel)
        {
            // A null target returns false rather than reaching ContainsKey, which throws on a null
            // key.
            return targetViewModel != null && _adorners.ContainsKey(targetViewModel);
        }

        public bool IsAnyDialogActive()
        {
            return _adorners.Any();
        }

        public IDialog GetActiveDialog(IViewAware targetViewModel)
        {
            if (!IsShowingDialog(targetViewModel))
                return null;

            AdornerLayer layer;
            if(!_adorners.TryGetValue(targetViewModel, out layer))
                return null;

            // The view tree is read on the layer's dispatcher because WPF elements can only be
            // touched from their owning thread.
            return layer.Dispatcher.Invoke(() =>
            {
                var view = targetViewModel.GetView() as FrameworkElement;
                var pair = TreeHelper.TryFindFirstAdornedChild(view);

                var child = pair.Item2;
                if (child == null)
                    return null;

                var adorners = layer.GetAdorners(child);
                if (adorners == null)
                    return null;

                // Takes the DataContext of the first ModalAdorner that has a child; the result is
                // null when there is none or when that context isn't an IDialog.
                var dialogView = adorners
                                                       .OfType<ModalAdorner>()
                                                       .Select(i => i.Child)
                                                       .FirstOrDefault(i => i != null);

                return dialogView?.DataContext as IDialog;
            });
        }

        public Task<bool> Show(CommonDialog dialog)
        {
            // The worker thread blocks in Invoke until the dialog closes; a null result from
            // ShowDialog becomes false.
            return Task.Factory.StartNew(() =>
                Application.Current.Dispatcher.Invoke(() =>
                    ShowDialog(dialog)));
        }

        //WPF doesn't give a recency timestamp, so if the user is alternating between back-to-back dialogs, it will each be animated
        //this tracks recency to avoid back-to-back dialogs being animated too.
        private void UpdateRecentlyShownWindow(IViewAware targetViewModel)
        {
            // Example: a dialog closes at 12.000 s, storing 12.300 s; a Show for the same target
            // at 12.200 s counts as back-to-back, one at 12.400 s animates. Each close overwrites
            // the stored time.
            _dialogTimestamps.AddOrUpdate(targetViewModel, DateTime.Now.AddMilliseconds(BackToBackWindowInMilliseconds),
                (t, d) => DateTime.Now.AddMilliseconds(BackToBackWindowInMilliseconds));
        }

        private bool WasRecentlyShowingDialog(IViewAware targetViewModel)
        {
            DateTime storedTime;
            // A target with no stored time is never treated as back-to-back.
            return _dialogTimestamps.TryGetValue(targetViewModel, out storedTime) && storedTime > DateTime.Now;
        }

        private static bool ShowDialog(CommonDialog dialog)
        {
            var window = Application.Current.MainWindow;
            // With a main window the dialog is owned by it and modal to it; otherwise it is shown
            // without an owner.
            var result = window != null ? dialog.ShowDialog(window) : dialog.ShowDialog();
            return result ?? false;
        }

        //Synchronization class that is used to prevent multiple windows from being shown while animating 
        private Task WaitOne()
        {
            // Completes at once only when nobody is queued and a release is stored, consuming that
            // release; otherwise the caller joins the queue in FIFO order.
            lock (_padlock)
            {
                var waiter = new TaskCompletionSource<object>();
                if (_waiters.Count > 0 || !_signaled)
                    _waiters.Enqueue(waiter);
                else
                {
                    waiter.SetResult(null);
                    _signaled = false;
                }
                return waiter.Task;
            }
        }

        private void Set()
        {
            TaskCompletionSource<object> toSignal = null;
            lock (_padlock)
            {
                // Each Set wakes exactly one queued waiter; with none queued it stores a single
                // release, and further Sets while one is stored add nothing.
                if (_waiters.Count > 0)
                    toSignal = _waiters.Dequeue();
                else if (!_signaled)
                    _signaled = true;
            }

            // The waiter is completed after leaving the lock, so any continuation that runs inline
            // does not run while _padlock is held.
            toSignal?.SetResult(null);
        } 

        /// <summary>
        /// One showing of one dialog: the covered element, its adorner layer, the dialog view model
        /// and whether to animate.
        /// </summary>
        private class DialogContext<T> where T : IDialog
        {
            private readonly FrameworkElement _baseView;
            private readonly bool _isBackToBack;
            private readonly AdornerLayer _layer;
            private readonly T _viewModel;

            public DialogContext(FrameworkElement baseView, T viewModel, AdornerLayer layer,
                bool isBackToBack = false)
            {
                _baseView = baseView;
                _viewModel = viewModel;
                _layer = layer;
                _isBackToBack = isBackToBack;
            }
                        
            public Task<T> Show()
            {
                var tcs = new TaskCompletionSource<T>();
                var view = _viewModel.BindToView();
                var adorner = BuildAdorner(_baseView, view, _isBackToBack);
                var focusedElement = GetFocusedElement();
                
                // The handler unsubscribes itself first, so a later Closed event from the same
                // view model cannot complete the task a second time.
                EventHandler handler = null;
                handler = (s, e) =>
                {
                    _viewModel.Closed -= handler;

                    if (_viewModel.Canceled)
                        tcs.SetCanceled();
                    else
                        tcs.TrySetResult(_viewModel);

                    // Resetting IsClosed keeps the view model reusable; otherwise a later Show
                    // would take the already-closed path and return without displaying it.
                    _viewModel.IsClosed = false;

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _layer.Remove(adorner);
                        _baseView.IsEnabled = true;
                        TrySetFocus(focusedElement);
                    });

                    // Queued at Input priority after the removal above, so commands re-evaluate
                    // CanExecute once the covered view is enabled again.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input,
                        new System.Action(CommandManager.InvalidateRequerySuggested));
                };

                // A view model already marked closed completes at once, without adding an adorner
                // or disabling the view.
                if (_viewModel.IsClosed)
                {
                    if (_viewModel.Canceled)
                        tcs.SetCanceled();
                    else
                        tcs.TrySetResult(_viewModel);

                    _viewModel.IsClosed = false;

                    return tcs.Task;
                }

                _viewModel.Closed += handler;
                _viewModel.IsClosed = false;

                var temp = adorner;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Disabling the covered view keeps input from reaching it while the dialog is
                    // up; the close handler reverses both steps.
                    _layer.Add(temp);
                    _baseView.IsEnabled = false;
                });

                return tcs.Task;
            }

            private static void TrySetFocus(IInputElement focusedElement)
            {
            	try
                {
                        // Focus goes to the nearest visible focusable ancestor of the element
                        // focused before the dialog, for example the panel around a TextBox that
                        // was hidden meanwhile.
                        var focusable = FindFocusable(focusedElement as DependencyObject);
                        if (focusable != null)
                        {
                            focusable.Focus();
                            return;
                        }

                        // Failed to identify a focused element.  Focus the main window at least.
                        Application.Current.MainWindow.Focus();
                }
                catch (Exception)
                {
                    //NOOP
                }
            }
            
            /// <summary>
            /// Walks the UI tree (visual or logical) to find the first ancestral element
            /// that can receive keyboard focus.
            /// </summary>
            private static IInputElement FindFocusable(DependencyObject priorFocusedElement)
            {
                // An element is accepted when it is focusable and, if it is a FrameworkElement,
                // visible; otherwise the walk moves to its parent. Only FrameworkElements are
                // climbed, so a non-FrameworkElement that cannot take focus ends the walk with
                // null.
                while (true)
                {
                    if (priorFocusedElement == null)
                        return null;

                    var focusable = priorFocusedElement as IInputElement;
                    if (focusable != null && focusable.Focusable)
                    {
                        if (priorFocusedElement is FrameworkElement fwe)
                        {
                            if (fwe.IsVisible)
                                return focusable;
                        }
                        else
                            return focusable; // Not a FrameworkElement, nothing more to check.
                    }

                    var fe = priorFocusedElement as FrameworkElement;
                    if (fe == null) break;

                    // Look for a UI parent in the visual tree first, then the logical tree.
                    priorFocusedElement = VisualTreeHelper.GetParent(fe) ?? LogicalTreeHelper.GetParent(fe);
                }

                return null;
            }

            //try to capture the element that currently has keyboard focus, so it can be restored when the dialog closes;
            //if this triggers an exception, no element is returned and the MainWindow is focused instead
            private IInputElement GetFocusedElement()
            {
                try
                {
                    var focusedElement = Keyboard.FocusedElement;
                    if (focusedElement != null)
                        return focusedElement;

                    // With no keyboard focus, falls back to the logical focus recorded for the
                    // window that contains the covered view.
                    return FocusManager.GetFocusedElement(_baseView.TryFindParent<Window>());
                }
                catch
                {
                    return null;
                }
            }
                       
            private static Adorner BuildAdorner(FrameworkElement baseView, object content,
                bool isBackToBack)
            {
                // A null view means BindToView produced no view for the view model.
                if (content == null)
                    throw new InvalidOperationException(
                        "A view is required to build a modal dialog. Check that the view for the given view model can be located.");

                var backdropFrameworkElement = content as Control;
                if (backdropFrameworkElement == null)
                    throw new InvalidOperationException(
                        "The view supplied for the content of the modal adorner must be a Control type.");

                // AnimateTransition is off for back-to-back dialogs, so replacing one dialog with
                // the next does not replay the transition.
                return new ModalAdorner(baseView)
                {
                    Child = backdropFrameworkElement,
                    AnimateTransition = !isBackToBack
                };
            }
        }
    }
}
