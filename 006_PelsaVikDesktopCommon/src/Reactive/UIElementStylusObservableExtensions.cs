/*
 * Turns the WPF stylus routed events of a UIElement into IObservable sequences by wrapping each
 * event with Rx's Observable.FromEventPattern. Every method follows the same shape: an add lambda
 * and a remove lambda capture the element, and Rx runs them when an observer subscribes and when
 * that subscription is disposed. No state is kept in the class, so subscribers do not share
 * anything. Nothing is attached to the element until Subscribe is called, and disposing the
 * subscription is what removes the handler.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive
{
    /// <summary>
    /// Observable extensions for observing UIElement's Stylus event.
    /// </summary>
    public static class UIElementStylusObservableExtensions
    {
        /// <summary>
        /// Each subscription attaches its own handler. For example, two subscribers to the same
        /// returned observable put two handlers on StylusButtonDown, and each is removed only when
        /// its own subscription is disposed. The element is dereferenced only inside the lambdas,
        /// so a null element goes unnoticed until something subscribes.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusButtonEventArgs>> ObserveStylusButtonDown(this UIElement element)
        {
            // The EventPattern carries both the sender and the args. Handled, and the button that
            // changed, are read from the args. Setting Handled in OnNext affects later handlers on
            // the route, because OnNext runs inside the event handler.
            return Observable.FromEventPattern<StylusButtonEventHandler, StylusButtonEventArgs>(
                h => element.StylusButtonDown += h,
                h => element.StylusButtonDown -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusButtonEventArgs>> ObserveStylusButtonUp(this UIElement element)
        {
            return Observable.FromEventPattern<StylusButtonEventHandler, StylusButtonEventArgs>(
                h => element.StylusButtonUp += h,
                h => element.StylusButtonUp -= h);
        }

        /// <summary>
        /// The args type is StylusDownEventArgs, which adds a tap count on top of StylusEventArgs.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusDownEventArgs>> ObserveStylusDown(this UIElement element)
        {
            return Observable.FromEventPattern<StylusDownEventHandler, StylusDownEventArgs>(
                h => element.StylusDown += h,
                h => element.StylusDown -= h);
        }

        /// <summary>
        /// StylusUp uses plain StylusEventArgs, unlike StylusDown, so sequences that pair the two
        /// need a common element type if they are merged.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusUp(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusUp += h,
                h => element.StylusUp -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusMove(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusMove += h,
                h => element.StylusMove -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusEnter(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusEnter += h,
                h => element.StylusEnter -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusLeave(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusLeave += h,
                h => element.StylusLeave -= h);
        }

        /// <summary>
        /// StylusInAirMove is raised while the pen hovers without touching. StylusMove covers
        /// contact movement, so a full hover-and-draw trace needs both streams.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusInAirMove(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusInAirMove += h,
                h => element.StylusInAirMove -= h);
        }
        
        /// <summary>
        /// The in-range and out-of-range streams report when the pen enters or leaves the
        /// digitizer's detection range, independent of Enter and Leave on this element.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusInRange(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusInRange += h,
                h => element.StylusInRange -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObserveStylusOutOfRange(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.StylusOutOfRange += h,
                h => element.StylusOutOfRange -= h);
        }

        /// <summary>
        /// The args expose which SystemGesture was recognised, and subscribers can filter on that
        /// value with Where.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusSystemGestureEventArgs>> ObserveStylusSystemGesture(this UIElement element)
        {
            return Observable.FromEventPattern<StylusSystemGestureEventHandler, StylusSystemGestureEventArgs>(
                h => element.StylusSystemGesture += h,
                h => element.StylusSystemGesture -= h);
        }

        /// <summary>
        /// The Preview variants wrap the tunnelling counterparts of the bubbling events above.
        /// Their values arrive before those of the matching non-preview observable for the same
        /// input. If a Preview subscriber marks the args Handled, later handlers that did not opt
        /// in to handled events are skipped, including the bubbling stream.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusButtonEventArgs>> ObservePreviewStylusButtonDown(this UIElement element)
        {
            return Observable.FromEventPattern<StylusButtonEventHandler, StylusButtonEventArgs>(
                h => element.PreviewStylusButtonDown += h,
                h => element.PreviewStylusButtonDown -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusButtonEventArgs>> ObservePreviewStylusButtonUp(this UIElement element)
        {
            return Observable.FromEventPattern<StylusButtonEventHandler, StylusButtonEventArgs>(
                h => element.PreviewStylusButtonUp += h,
                h => element.PreviewStylusButtonUp -= h);
        }

        /// <summary>
        /// This is the tunnelling counterpart of ObserveStylusDown and carries the same
        /// StylusDownEventArgs.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusDownEventArgs>> ObservePreviewStylusDown(this UIElement element)
        {
            return Observable.FromEventPattern<StylusDownEventHandler, StylusDownEventArgs>(
                h => element.PreviewStylusDown += h,
                h => element.PreviewStylusDown -= h);
        }

        /// <summary>
        /// This wraps PreviewStylusUp and, like ObserveStylusUp, carries plain StylusEventArgs.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObservePreviewStylusUp(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.PreviewStylusUp += h,
                h => element.PreviewStylusUp -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObservePreviewStylusMove(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.PreviewStylusMove += h,
                h => element.PreviewStylusMove -= h);
        }

        /// <summary>
        /// Hover movement tunnels too, so ancestors can see in-air moves before the element under
        /// the pen does.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObservePreviewStylusInAirMove(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.PreviewStylusInAirMove += h,
                h => element.PreviewStylusInAirMove -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObservePreviewStylusInRange(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.PreviewStylusInRange += h,
                h => element.PreviewStylusInRange -= h);
        }

        public static IObservable<System.Reactive.EventPattern<StylusEventArgs>> ObservePreviewStylusOutOfRange(this UIElement element)
        {
            return Observable.FromEventPattern<StylusEventHandler, StylusEventArgs>(
                h => element.PreviewStylusOutOfRange += h,
                h => element.PreviewStylusOutOfRange -= h);
        }

        /// <summary>
        /// Values are delivered on the thread that raises the event, normally the element's
        /// dispatcher thread. Work done in OnNext therefore blocks input processing unless the
        /// sequence is moved elsewhere with ObserveOn.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<StylusSystemGestureEventArgs>> ObservePreviewStylusSystemGesture(this UIElement element)
        {
            return Observable.FromEventPattern<StylusSystemGestureEventHandler, StylusSystemGestureEventArgs>(
                h => element.PreviewStylusSystemGesture += h,
                h => element.PreviewStylusSystemGesture -= h);
        }
    }
}
