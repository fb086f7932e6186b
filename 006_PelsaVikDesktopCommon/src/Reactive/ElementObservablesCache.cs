/*
 * Caches one observable per string key for a UI element held only by weak reference, and ends them
 * all together when the linked cancellation token fires or Close is called. Each factory runs once
 * per key through a Lazy stored in a concurrent dictionary. Its result is cut off by TakeUntil on
 * the shared _unwire sequence. Once the cache is closed, every lookup returns an empty sequence
 * instead.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;

namespace PelsaVik.Desktop.Common.Reactive
{
	internal class ElementObservablesCache : IDisposable
	{
		private static readonly Lazy<UIElement> EmptyElement = new Lazy<UIElement>(() => new UIElement());
		private readonly WeakReference<UIElement> _uiElement;
		private readonly ConcurrentDictionary<string, Lazy<object>> _lookup = new ConcurrentDictionary<string, Lazy<object>>();
		private readonly IObservable<Unit> _unwire;
		private readonly CancellationTokenSource _ts;
		public ElementObservablesCache(UIElement uiElement, CancellationToken token = default)
		{
			// An already cancelled token leaves the cache closed with no token source, element
			// reference or _unwire. Close, RegisterOrReturn and TryGetElement check for this case
			// first, so those fields are not read.
			Closed = token.IsCancellationRequested;
			if (Closed)
			{
				return;
			}
			_ts = CancellationTokenSource.CreateLinkedTokenSource(token);
			_unwire = _ts.Token.ToObservable(Close);
			_uiElement = new WeakReference<UIElement>(uiElement);
		}
		public void Close()
		{
			if (Closed)
			{
				return;
			}
			if (!_ts.IsCancellationRequested)
			{
				_ts.Cancel();
			}
			Closed = true;
			_lookup.Clear();
		}
		public bool Closed
		{
			get; private set;
		}
		private IObservable<T> RegisterOrReturn<T>(string key, Func<IObservable<T>> valueFactory)
		{
			if(Closed)
			{
				return Observable.Empty<T>();
			}
			// Only the Lazy kept in the dictionary is evaluated, so the factory runs once per key
			// even if racing callers build extra wrappers. Reusing a key with a different T fails
			// the cast.
			return (IObservable<T>)_lookup.GetOrAdd(key, (s) => new Lazy<object>(() => valueFactory().TakeUntil(_unwire))).Value;

		}
		public IObservable<T> GetOrAdd<T>(string name, Func<UIElement, IObservable<T>> valueFactory)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}
			if (valueFactory == null)
			{
				throw new ArgumentNullException(nameof(valueFactory));
			}
			return RegisterOrReturn(name, () => valueFactory(GetElement()));
		}
		public IObservable<T> GetOrAdd<T>(Func<UIElement, IObservable<T>> valueFactory, [CallerMemberName] string name = null)
		{
			return GetOrAdd(name, valueFactory);
		}
		private UIElement GetElement()
		{
			return _uiElement.TryGetTarget(out UIElement result) ? result : EmptyElement.Value;
		}
		public bool TryGetElement(out UIElement element)
		{
			if(_uiElement != null)
			{
				return _uiElement.TryGetTarget(out element);
			}
			element = null;
			return false;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
