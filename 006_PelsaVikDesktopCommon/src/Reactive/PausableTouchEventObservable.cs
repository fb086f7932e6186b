/*
 * Wraps a UIElement's touch events as observables that stop delivering once a caller-supplied
 * predicate returns false. Each Observe method passes a factory and its own method name to an
 * ElementObservablesCache built over the element and token, so the cache decides whether a stream
 * is created or reused. Each factory pipes the element's raw touch stream through
 * UsingPropagation. Disposing this object disposes the cache.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive
{
    /// <summary>
    /// Used for UIElement observables that will "pause" a stream when the propagation
    /// is not allowed.  This is useful for cases where a UIElement may exist below 
    /// another element due to the view model; the view model determines which element(s) 
    /// can handle the event, so this type uses a short-circuit pattern to allow or reject
    /// the event propagation.
    /// </summary>
    public sealed class PausableTouchEventObservable : ITouchEventObservable, IDisposable
    {

        /// <summary>
        /// Evaluated on every event as it arrives, not once at subscription, so it can read the
        /// view model's current state.
        /// </summary>
        private readonly Func<bool> _allowPropagation;
        private readonly ElementObservablesCache _observables;
        
        public PausableTouchEventObservable(
            UIElement uiElement, 
            Func<bool> allowPropagation,
            CancellationToken token = default)
        {
            // Checked before the cache is built from the element on the next line.
            if (uiElement == null) throw new ArgumentNullException(nameof(uiElement));
            _observables = new(uiElement, token);
            // A null predicate becomes one that always returns true, so the streams then pass
            // every event and never complete on their own.
            _allowPropagation = allowPropagation ?? (() => true); // should be infrequent - just put closure inline
        }

        /// <summary>
        /// TakeWhile completes the sequence the first time the predicate returns false. That event
        /// is dropped, and the subscription gets nothing more even if the predicate later returns
        /// true. For example, if events A, B and C arrive while the predicate returns true, false
        /// and true, only A is delivered. A predicate that throws ends the sequence with OnError.
        /// </summary>
        public IObservable<T> UsingPropagation<T>(IObservable<T> observable) =>
            observable.TakeWhile(x => _allowPropagation());

        /// <summary>
        /// The method name is the cache key, so each event kind gets its own entry.
        /// </summary>
        public IObservable<EventPattern<TouchEventArgs>> ObserveTouchDown() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveTouchDown()),
                nameof(ObserveTouchDown));

        public IObservable<EventPattern<TouchEventArgs>> ObserveTouchEnter() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveTouchEnter()),
                nameof(ObserveTouchEnter));

        public IObservable<EventPattern<TouchEventArgs>> ObserveTouchLeave() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveTouchLeave()),
                nameof(ObserveTouchLeave));

        public IObservable<EventPattern<TouchEventArgs>> ObserveTouchMove() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveTouchMove()),
                nameof(ObserveTouchMove));

        public IObservable<EventPattern<TouchEventArgs>> ObserveTouchUp() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveTouchUp()),
                nameof(ObserveTouchUp));

        public IObservable<EventPattern<TouchEventArgs>> ObserveGotTouchCapture() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveGotTouchCapture()),
                nameof(ObserveGotTouchCapture));

        public IObservable<EventPattern<TouchEventArgs>> ObserveLostTouchCapture() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObserveLostTouchCapture()),
                nameof(ObserveLostTouchCapture));

        public IObservable<EventPattern<TouchEventArgs>> ObservePreviewTouchDown() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObservePreviewTouchDown()),
                nameof(ObservePreviewTouchDown));

        public IObservable<EventPattern<TouchEventArgs>> ObservePreviewTouchMove() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObservePreviewTouchMove()),
                nameof(ObservePreviewTouchMove));

        public IObservable<EventPattern<TouchEventArgs>> ObservePreviewTouchUp() =>
            _observables.GetOrAdd(
                e => UsingPropagation(e.ObservePreviewTouchUp()),
                nameof(ObservePreviewTouchUp));

        #region IDisposable

        /// <summary>
        /// Disposal is delegated entirely to the cache.
        /// </summary>
        public void Dispose() => _observables?.Dispose();

        #endregion
    }
    
}
