/*
 * Keeps the items in a list whose index 0 is the top, so Push inserts at the front and trims the
 * tail, while Pop, Peek, Remove and Clear all work on that one list. Every change raises a single
 * Reset notification instead of an add or remove event, so bound views reload the whole list.
 */
using System.Collections;
using System.Collections.Specialized;

namespace PelsaVik.ArcFMSolutionCenter
{
    /// <summary>
    /// A stack that reports its changes and holds at most <c>capacity</c> items: pushing onto a full
    /// stack drops the oldest. It enumerates from the top (the newest) down.
    /// </summary>
    public class ObservableStack<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly int _capacity;
        private readonly List<T> _items = new List<T>();

        public ObservableStack(int capacity)
        {
            _capacity = capacity;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;

        /// <summary>
        /// With capacity 3 and items C,B,A (newest first), pushing D gives D,C,B,A and then drops
        /// A, leaving D,C,B. With a capacity of zero or less the pushed item is dropped at once,
        /// yet the change is still reported.
        /// </summary>
        public void Push(T item)
        {
            _items.Insert(0, item);
            if (_items.Count > _capacity)
                _items.RemoveAt(_items.Count - 1);
            OnChanged();
        }

        public T Pop()
        {
            // Peek runs first, so an empty stack throws before anything is removed or reported.
            var item = Peek();
            _items.RemoveAt(0);
            OnChanged();
            return item;
        }

        public T Peek()
        {
            if (_items.Count == 0)
                throw new InvalidOperationException("The stack is empty.");
            return _items[0];
        }

        public bool Remove(T item)
        {
            var removed = _items.Remove(item);
            if (removed)
                OnChanged();
            return removed;
        }

        public void Clear()
        {
            _items.Clear();
            OnChanged();
        }

        /// <summary>
        /// Enumerates a copy, so the stack can change during a loop without breaking the
        /// enumerator.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => _items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void OnChanged() =>
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
