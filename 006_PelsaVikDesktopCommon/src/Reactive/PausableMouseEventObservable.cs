/*
 * Exposes the mouse and mouse-capture events of one WPF element as observables that end once a
 * caller-supplied predicate returns false. Each public Observe method asks the shared
 * ElementObservablesCache for a stream, passing its own method name and a factory. The cache is
 * built in the constructor from the element and the cancellation token. The factory calls the
 * matching Observe method on the value the cache passes in and wraps the result in
 * UsingPropagation. Dispose is forwarded to that cache.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Reactive
{
    public sealed class PausableMouseEventObservable : IMouseEventObservable
    {
        /// <summary>
        /// The gate is evaluated on every incoming event of every subscription, not once at
        /// subscription time, so its answer may change while streams are live. It runs on whatever
        /// thread delivers the event to the TakeWhile operator.
        /// </summary>
        private readonly Func<bool> _allowPropagation;
        /// <summary>
        /// Shared by all the Observe methods. It is assigned once in the constructor and is
        /// readonly, so it is set for any constructed instance.
        /// </summary>
        private readonly ElementObservablesCache _observables;

        /// <summary>
        /// A null uiElement throws ArgumentNullException before the cache is created. A null
        /// allowPropagation is accepted and means events always flow. The token is handed to the
        /// cache unchanged.
        /// </summary>
        public PausableMouseEventObservable(UIElement uiElement, Func<bool> allowPropagation, CancellationToken token = default)
        {
            // The discard assignment exists only to run the null check; the element is not kept in
            // a field of this class, only passed on to the cache.
            _ = uiElement ?? throw new ArgumentNullException(nameof(uiElement));
            _observables = new ElementObservablesCache(uiElement, token);

            // Substituting an always-true predicate means UsingPropagation never has to test for
            // null.
            _allowPropagation = allowPropagation ?? (() => true);
        }

        /// <summary>
        /// TakeWhile checks the predicate for each element. On the first false it drops that event
        /// and completes the sequence for that subscriber, and later true answers do not revive it.
        /// Example: if the predicate answers true, true, false, true across four mouse moves, a
        /// subscriber receives moves one and two, then OnCompleted. Each subscription runs its own
        /// TakeWhile, so subscribing again after a stop delivers events again while the predicate
        /// holds.
        /// </summary>
        public IObservable<T> UsingPropagation<T>(IObservable<T> observable)
        {
            return observable.TakeWhile(x => _allowPropagation());
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseEventArgs>> ObserveMouseMove()
        {
            // Every Observe method has this shape. The factory runs against whatever the cache
            // supplies, and the nameof string tells the cache which event stream is being
            // requested.
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseMove()), nameof(ObserveMouseMove));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseEventArgs>> ObservePreviewMouseMove()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseMove()), nameof(ObservePreviewMouseMove));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseDown()), nameof(ObserveMouseDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseUp()), nameof(ObserveMouseUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseDown()), nameof(ObservePreviewMouseDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseUp()), nameof(ObservePreviewMouseUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseLeftButtonDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseLeftButtonDown()), nameof(ObserveMouseLeftButtonDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseLeftButtonUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseLeftButtonUp()), nameof(ObserveMouseLeftButtonUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseLeftButtonDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseLeftButtonDown()), nameof(ObservePreviewMouseLeftButtonDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseLeftButtonUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseLeftButtonUp()), nameof(ObservePreviewMouseLeftButtonUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseRightButtonDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseRightButtonDown()), nameof(ObserveMouseRightButtonDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObserveMouseRightButtonUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseRightButtonUp()), nameof(ObserveMouseRightButtonUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseRightButtonDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseRightButtonDown()), nameof(ObservePreviewMouseRightButtonDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseButtonEventArgs>> ObservePreviewMouseRightButtonUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseRightButtonUp()), nameof(ObservePreviewMouseRightButtonUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseWheelEventArgs>> ObserveMouseWheel()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveMouseWheel()), nameof(ObserveMouseWheel));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseWheelEventArgs>> ObservePreviewMouseWheel()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewMouseWheel()), nameof(ObservePreviewMouseWheel));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseEventArgs>> ObserveGotMouseCapture()
        {
            // Capture notifications pass through the same TakeWhile gate as button and move
            // events, so a false answer ends capture streams for that subscriber too.
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveGotMouseCapture()), nameof(ObserveGotMouseCapture));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<MouseEventArgs>> ObserveLostMouseCapture()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveLostMouseCapture()), nameof(ObserveLostMouseCapture));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseCaptureWithinChanged()
        {
            // Property-change streams are gated the same way. Once a subscriber's stream has
            // completed, it sees no later IsMouseCaptureWithin change even after the predicate
            // turns true again.
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveIsMouseCaptureWithinChanged()), nameof(ObserveIsMouseCaptureWithinChanged));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseCapturedChanged()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveIsMouseCapturedChanged()), nameof(ObserveIsMouseCapturedChanged));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsMouseDirectlyOverChanged()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveIsMouseDirectlyOverChanged()), nameof(ObserveIsMouseDirectlyOverChanged));
        }

        /// <inheritdoc/>
        public void Dispose() => _observables?.Dispose();
    }
}
