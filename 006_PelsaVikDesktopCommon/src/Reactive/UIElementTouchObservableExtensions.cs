/*
 * Turns ten touch events of a UIElement, including the tunnelling Preview ones, into Rx
 * observables through FromEventPattern, each emitting the sender and its TouchEventArgs. The
 * observables are lazy: the element's event is subscribed only when Subscribe is called. They
 * never complete on their own, so disposing the subscription is what detaches the handler.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive
{
    /// <summary>
    /// Observable extensions for observing UIElement's Touch events. Each subscription attaches
    /// its own handler, and disposing it removes the handler.
    /// </summary>
    public static class UIElementTouchObservableExtensions
    {
        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveTouchDown(this UIElement element)
        {
            // The add and remove lambdas capture element, so a null element fails with
            // NullReferenceException at Subscribe, not here.
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.TouchDown += h,
                h => element.TouchDown -= h);
        }

        /// <summary>
        /// TouchEnter fires when a touch moves into the element's bounds, and TouchLeave when it
        /// moves out.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveTouchEnter(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.TouchEnter += h,
                h => element.TouchEnter -= h);
        }

        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveTouchLeave(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.TouchLeave += h,
                h => element.TouchLeave -= h);
        }

        /// <summary>
        /// Raised for each movement of a touch, so a subscriber receives many values per gesture.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveTouchMove(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.TouchMove += h,
                h => element.TouchMove -= h);
        }

        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveTouchUp(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.TouchUp += h,
                h => element.TouchUp -= h);
        }

        /// <summary>
        /// Raised when this element captures a touch device; LostTouchCapture below is its
        /// counterpart when capture is released or moved.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveGotTouchCapture(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.GotTouchCapture += h,
                h => element.GotTouchCapture -= h);
        }

        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObserveLostTouchCapture(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.LostTouchCapture += h,
                h => element.LostTouchCapture -= h);
        }

        /// <summary>
        /// Preview events tunnel from the root down and are raised before the matching bubbling
        /// event, so setting e.Handled in a subscriber here keeps ordinary TouchDown handlers from
        /// running.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObservePreviewTouchDown(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.PreviewTouchDown += h,
                h => element.PreviewTouchDown -= h);
        }

        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObservePreviewTouchMove(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.PreviewTouchMove += h,
                h => element.PreviewTouchMove -= h);
        }

        /// <summary>
        /// Handlers run on the thread raising the event, which is the element's UI thread, so
        /// subscribers can use the element directly.
        /// </summary>
        public static IObservable<System.Reactive.EventPattern<TouchEventArgs>> ObservePreviewTouchUp(this UIElement element)
        {
            return Observable.FromEventPattern<EventHandler<TouchEventArgs>, TouchEventArgs>(
                h => element.PreviewTouchUp += h,
                h => element.PreviewTouchUp -= h);
        }
    }
}
