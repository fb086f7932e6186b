/*
 * Exposes keyboard and focus event streams of a UI element that a caller-supplied predicate can
 * cut short, building each stream once and sharing it. Every Observe method hands a factory to an
 * ElementObservablesCache keyed by the method's own name. The factory wraps the element's event
 * stream in UsingPropogation, and disposing ends all cached streams through the cache.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
namespace PelsaVik.Desktop.Common.Reactive
{
	public sealed class PausableKeyboardEventObservable : IKeyboardEventObservable, IDisposable
	{
		private readonly ElementObservablesCache _observables;
		private readonly Func<bool> _allowPropogation;

		public PausableKeyboardEventObservable(UIElement uiElement, Func<bool> allowPropogation, CancellationToken token = default)
		{
			// A token that is already cancelled yields a closed cache, so every Observe method
			// then returns an empty sequence. A null predicate is replaced by one that always
			// allows events.
			_observables = uiElement != null ? new ElementObservablesCache(uiElement, token) : throw new ArgumentNullException(nameof(uiElement));
			_allowPropogation = allowPropogation ?? (() => true);
		}

		public IObservable<EventPattern<KeyEventArgs>> ObserveKeyDown()
		{
			// The CallerMemberName parameter makes the key "ObserveKeyDown" here, so repeat calls
			// return the same observable. The other Observe methods work the same way.
			return _observables.GetOrAdd(e => UsingPropogation(e.ObserveKeyDown()));
		}

		public IObservable<EventPattern<KeyEventArgs>> ObserveKeyUp()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObserveKeyUp()));
		}

		public IObservable<EventPattern<KeyEventArgs>> ObservePreviewKeyDown()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObservePreviewKeyDown()));
		}

		public IObservable<EventPattern<KeyEventArgs>> ObservePreviewKeyUp()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObservePreviewKeyUp()));
		}

		public IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObserveGotKeyboardFocus()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObserveGotKeyboardFocus()));
		}

		public IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObserveLostKeyboardFocus()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObserveLostKeyboardFocus()));
		}

		public IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObservePreviewGotKeyboardFocus()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObservePreviewGotKeyboardFocus()));
		}

		public IObservable<EventPattern<KeyboardFocusChangedEventArgs>> ObservePreviewLostKeyboardFocus()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObservePreviewLostKeyboardFocus()));
		}

		public IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsKeyboardFocusWithinChanged()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObserveIsKeyboardFocusWithinChanged()));
		}

		public IObservable<EventPattern<DependencyPropertyChangedEventArgs>> ObserveIsKeyboardFocusedChanged()
		{
			return _observables.GetOrAdd(e => UsingPropogation(e.ObserveIsKeyboardFocusedChanged()));
		}

		public IObservable<T> UsingPropogation<T>(IObservable<T> observable)
		{
			// The predicate is checked on each event, not at subscription. A subscription
			// completes at the first event seen while the predicate returns false, and that event
			// is dropped.
			return observable.TakeWhile(x => _allowPropogation());
		}

		public void Dispose()
		{
			_observables?.Dispose();
		}
	}
}
