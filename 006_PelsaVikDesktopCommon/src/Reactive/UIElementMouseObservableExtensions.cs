/*
 * Wraps the mouse, wheel and capture events of a WPF UIElement as Rx observables, each built the
 * same way through Observable.FromEventPattern with an add lambda and a remove lambda. Nothing is
 * attached when a method is called: each subscription adds its own handler to the element's event,
 * and disposing that subscription removes it again. Several subscribers therefore mean several
 * handlers on the element, and events raised before subscribing are not replayed. Because the
 * lambdas run only at subscribe time, a null element does not fail at the call but when the
 * sequence is first subscribed.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive
{
    /// <summary>
    /// In every method the EventPattern sender is the element the handler was added to, while the
    /// routed-event source, for routed events, sits in the args' Source and OriginalSource
    /// properties.
    /// </summary>
    public static class UIElementMouseObservableExtensions
    {
        // --- Mouse move ---
        public static IObservable<EventPattern<MouseEventArgs>> ObserveMouseMove(this UIElement element)
            => Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => element.MouseMove += h,
                h => element.MouseMove -= h);

        /// <summary>
        /// Preview events tunnel from the root down, so this sequence fires before the bubbling
        /// MouseMove of the same element; setting Handled here hides the move from ordinary
        /// handlers attached with +=, including ObserveMouseMove subscribers.
        /// </summary>
        public static IObservable<EventPattern<MouseEventArgs>> ObservePreviewMouseMove(this UIElement element)
            => Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => element.PreviewMouseMove += h,
                h => element.PreviewMouseMove -= h);

        // --- Buttons ---
        public static IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseDown(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.MouseDown += h,
                h => element.MouseDown -= h);

        /// <summary>
        /// Handlers attached with += do not run for events already marked Handled, so a button
        /// release consumed by a child control may never reach this sequence.
        /// </summary>
        public static IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseUp(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.MouseUp += h,
                h => element.MouseUp -= h);

        /// <summary>
        /// A Preview subscriber can set e.Handled to stop the matching bubbling MouseDown, and the
        /// button-specific events derived from it, from reaching ordinary handlers.
        /// </summary>
        public static IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseDown(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.PreviewMouseDown += h,
                h => element.PreviewMouseDown -= h);

        public static IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseUp(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.PreviewMouseUp += h,
                h => element.PreviewMouseUp -= h);

        /// <summary>
        /// In WPF the left-button event is raised from MouseDown for the left button only, so for a
        /// left click both this and ObserveMouseDown can emit for the same press.
        /// </summary>
        public static IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseLeftButtonDown(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.MouseLeftButtonDown += h,
                h => element.MouseLeftButtonDown -= h);

        public static IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseLeftButtonUp(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.MouseLeftButtonUp += h,
                h => element.MouseLeftButtonUp -= h);

        /// <summary>
        /// Useful when a child would otherwise mark the press handled before it bubbles, since this
        /// sequence sees it on the way down first.
        /// </summary>
        public static IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseLeftButtonDown(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.PreviewMouseLeftButtonDown += h,
                h => element.PreviewMouseLeftButtonDown -= h);

        public static IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseLeftButtonUp(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.PreviewMouseLeftButtonUp += h,
                h => element.PreviewMouseLeftButtonUp -= h);

        /// <summary>
        /// The args' ChangedButton is the right button here; use ObserveMouseDown instead to see
        /// all buttons in one sequence.
        /// </summary>
        public static IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseRightButtonDown(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.MouseRightButtonDown += h,
                h => element.MouseRightButtonDown -= h);

        public static IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseRightButtonUp(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.MouseRightButtonUp += h,
                h => element.MouseRightButtonUp -= h);

        public static IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseRightButtonDown(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.PreviewMouseRightButtonDown += h,
                h => element.PreviewMouseRightButtonDown -= h);

        public static IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseRightButtonUp(this UIElement element)
            => Observable.FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(
                h => element.PreviewMouseRightButtonUp += h,
                h => element.PreviewMouseRightButtonUp -= h);

        // --- Enter/leave/wheel/capture/hover ---
        public static IObservable<EventPattern<MouseEventArgs>> ObserveMouseEnter(this UIElement element)
            => Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => element.MouseEnter += h,
                h => element.MouseEnter -= h);

        /// <summary>
        /// Enter and leave are direct events raised on the element itself rather than bubbled from
        /// children, so they pair per element and are not affected by a child marking them handled.
        /// </summary>
        public static IObservable<EventPattern<MouseEventArgs>> ObserveMouseLeave(this UIElement element)
            => Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => element.MouseLeave += h,
                h => element.MouseLeave -= h);

        /// <summary>
        /// MouseWheelEventArgs.Delta is positive when the wheel turns away from the user and
        /// negative toward; scrolling containers may mark it handled, in which case only the
        /// Preview variant still reaches subscribers.
        /// </summary>
        public static IObservable<EventPattern<MouseWheelEventArgs>> ObserveMouseWheel(this UIElement element)
            => Observable.FromEventPattern<MouseWheelEventHandler, MouseWheelEventArgs>(
                h => element.MouseWheel += h,
                h => element.MouseWheel -= h);

        public static IObservable<EventPattern<MouseWheelEventArgs>> ObservePreviewMouseWheel(this UIElement element)
            => Observable.FromEventPattern<MouseWheelEventHandler, MouseWheelEventArgs>(
                h => element.PreviewMouseWheel += h,
                h => element.PreviewMouseWheel -= h);

        /// <summary>
        /// Got and lost capture pair with Mouse.Capture and ReleaseMouseCapture, so a drag can be
        /// tracked as the span between one notification from each sequence.
        /// </summary>
        public static IObservable<EventPattern<MouseEventArgs>> ObserveGotMouseCapture(this UIElement element)
            => Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => element.GotMouseCapture += h,
                h => element.GotMouseCapture -= h);

        public static IObservable<EventPattern<MouseEventArgs>> ObserveLostMouseCapture(this UIElement element)
            => Observable.FromEventPattern<MouseEventHandler, MouseEventArgs>(
                h => element.LostMouseCapture += h,
                h => element.LostMouseCapture -= h);

        /// <summary>
        /// Unlike the routed events above, property-changed events carry boxed bool OldValue and
        /// NewValue, and this one changes when the element or any descendant holds capture.
        /// </summary>
        public static IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseCaptureWithinChanged(this UIElement element)
            => Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                h => element.IsMouseCaptureWithinChanged += h,
                h => element.IsMouseCaptureWithinChanged -= h);

        /// <summary>
        /// Emits only for capture held by this element itself, not by a descendant, in contrast to
        /// ObserveIsMouseCaptureWithinChanged.
        /// </summary>
        public static IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseCapturedChanged(this UIElement element)
            => Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                h => element.IsMouseCapturedChanged += h,
                h => element.IsMouseCapturedChanged -= h);

        /// <summary>
        /// Changes only when this element is the topmost hit under the pointer, so moving onto a
        /// child flips it to false even though the pointer is still inside the element's bounds.
        /// </summary>
        public static IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseDirectlyOverChanged(this UIElement element)
            => Observable.FromEventPattern<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                h => element.IsMouseDirectlyOverChanged += h,
                h => element.IsMouseDirectlyOverChanged -= h);
    }
}
