/*
 * Exposes the stylus events of one WPF element, tunnelling Preview variants included, as
 * observables that end once a caller-supplied predicate returns false. Every Observe method gets
 * its stream from a shared ElementObservablesCache built from the element and token. Each passes
 * its method name and a factory that calls the same-named method on the value the cache supplies,
 * wrapped in UsingPropagation. Disposing this object disposes the cache.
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
    public sealed class PausableStylusEventObservable : IStylusEventObservable
    {
        /// <summary>
        /// Consulted per event and per subscription, so callers can flip it at any time; a false
        /// answer only ends the subscriptions that see an event while it is false.
        /// </summary>
        private readonly Func<bool> _allowPropagation;
        /// <summary>
        /// Holds every stream this class hands out; created in the constructor and never
        /// reassigned.
        /// </summary>
        private readonly ElementObservablesCache _observables;

        /// <summary>
        /// The element is required and checked first. A missing predicate becomes one that always
        /// allows events. The token goes straight to the cache.
        /// </summary>
        public PausableStylusEventObservable(UIElement uiElement, Func<bool> allowPropagation, CancellationToken token = default)
        {
            _ = uiElement ?? throw new ArgumentNullException(nameof(uiElement));
            _observables = new ElementObservablesCache(uiElement, token);

            // With this fallback, passing null behaves exactly like passing a predicate that
            // always returns true.
            _allowPropagation = allowPropagation ?? (() => true);
        }

        /// <summary>
        /// On the first event for which the predicate is false, that event is discarded and the
        /// subscriber's sequence completes. Example: a stylus drag of five moves with the flag
        /// cleared before move three yields moves one and two, then completion, even if the flag is
        /// set again before move four.
        /// </summary>
        public IObservable<T> UsingPropagation<T>(IObservable<T> observable)
        {
            return observable.TakeWhile(x => _allowPropagation());
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusButtonEventArgs>> ObserveStylusButtonDown()
        {
            // All methods below repeat this pattern; only the inner Observe call and the nameof
            // string change, and the pair must match so each request names the stream it builds.
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusButtonDown()), nameof(ObserveStylusButtonDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusButtonEventArgs>> ObserveStylusButtonUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusButtonUp()), nameof(ObserveStylusButtonUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusDownEventArgs>> ObserveStylusDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusDown()), nameof(ObserveStylusDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusUp()), nameof(ObserveStylusUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusMove()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusMove()), nameof(ObserveStylusMove));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusEnter()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusEnter()), nameof(ObserveStylusEnter));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusLeave()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusLeave()), nameof(ObserveStylusLeave));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusInAirMove()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusInAirMove()), nameof(ObserveStylusInAirMove));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusInRange()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusInRange()), nameof(ObserveStylusInRange));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObserveStylusOutOfRange()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusOutOfRange()), nameof(ObserveStylusOutOfRange));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusSystemGestureEventArgs>> ObserveStylusSystemGesture()
        {
            // System gestures are gated like ordinary stylus input, so a gesture arriving while
            // the predicate is false also ends that subscriber's stream.
            return _observables.GetOrAdd(e => UsingPropagation(e.ObserveStylusSystemGesture()), nameof(ObserveStylusSystemGesture));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusButtonEventArgs>> ObservePreviewStylusButtonDown()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusButtonDown()), nameof(ObservePreviewStylusButtonDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusButtonEventArgs>> ObservePreviewStylusButtonUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusButtonUp()), nameof(ObservePreviewStylusButtonUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusDownEventArgs>> ObservePreviewStylusDown()
        {
            // Preview events tunnel before the matching bubbling ones, but each Preview stream
            // runs its own TakeWhile, so one of the pair completing does not end the other.
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusDown()), nameof(ObservePreviewStylusDown));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusUp()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusUp()), nameof(ObservePreviewStylusUp));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusInAirMove()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusInAirMove()), nameof(ObservePreviewStylusInAirMove));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusInRange()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusInRange()), nameof(ObservePreviewStylusInRange));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusEventArgs>> ObservePreviewStylusOutOfRange()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusOutOfRange()), nameof(ObservePreviewStylusOutOfRange));
        }

        /// <inheritdoc/>
        public IObservable<EventPattern<StylusSystemGestureEventArgs>> ObservePreviewStylusSystemGesture()
        {
            return _observables.GetOrAdd(e => UsingPropagation(e.ObservePreviewStylusSystemGesture()), nameof(ObservePreviewStylusSystemGesture));
        }

        /// <summary>
        /// Forwards disposal to the cache; the null test only guards the field, which the
        /// constructor always assigns.
        /// </summary>
        public void Dispose()
        {
            if (_observables != null)
            {
                _observables.Dispose();
            }
        }
    }
}
