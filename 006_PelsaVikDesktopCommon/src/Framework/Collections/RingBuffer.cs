using System.Collections;

namespace PelsaVik.Desktop.Common.Framework.Collections;

/// <summary>
/// Fixed-capacity buffer that keeps the newest items. Once full, each push drops the oldest. All
/// access goes through one lock.
/// </summary>
public class RingBuffer<T> : IReadOnlyCollection<T>
{
    private readonly object _padlock = new();
    private readonly int _size;
    private int _endIndex;
    private readonly T[] _items;
    private int _startIndex;

    public RingBuffer(int size)
    {
        _size = size;
        _items = new T[size];
    }

    public void Push(T item)
    {
        lock (_padlock)
        {
            if (IsFull)
            {
                // Frees the oldest slot so the count never exceeds the capacity. With size 3
                // holding A, B and C, pushing D leaves B, C and D.
                TrimEnd();
            }

            _items[_endIndex] = item;
            Count++;
            // Wraps to slot 0 after the last slot, so with size 3 index 2 advances to 0.
            _endIndex = ++_endIndex % _size;
        }
    }

    private void TrimEnd()
    {
        if (Count == 0)
        {
            return;
        }

        _items[_startIndex] = default;
        _startIndex = (_startIndex + 1) % _size;
        Count--;
    }

    private bool IsFull => Count == _size;

    public bool TryPeek(out T item)
    {
        lock (_padlock)
        {
            if (Count == 0)
            {
                item = default;
                return false;
            }

            // _endIndex points one past the newest item, so step back one and wrap to the last
            // slot.
            var newEndIndex = _endIndex - 1;
            if (newEndIndex < 0)
            {
                newEndIndex = _size - 1;
            }

            item = _items[newEndIndex];
            return true;
        }
    }

    public bool TryPop(out T item)
    {
        lock (_padlock)
        {
            if (Count == 0)
            {
                item = default;
                return false;
            }

            // Pop takes the newest item, like a stack, while trimming drops the oldest.
            var positiveIndex = _endIndex - 1;
            if (positiveIndex < 0)
            {
                positiveIndex = _size - 1;
            }

            // Update the index in the backing store so that it can access it next time around.
            _endIndex = positiveIndex;

            Count--;
            item = _items[positiveIndex];

            return true;
        }
    }

    public int Count { get; private set; }

    public IEnumerator<T> GetEnumerator()
    {
        // Create a snapshot of the current items; we can't return an enumerable directly because that's just iterating our wrapped shared collection
        // and that can be changing while its being iterated. If we snapshot 1st we maintain a locked copy.
        T[] clone;
        lock (_padlock)
        {
            // Walks backwards from the newest item, so the snapshot runs newest to oldest.
            var index = _endIndex;
            clone = new T[Count];
            for (var clonedIndex = 0; clonedIndex < clone.Length; clonedIndex++)
            {
                index--;

                if (index < 0)
                {
                    index = _size - 1;
                }

                clone[clonedIndex] = _items[index];
            }
        }
        return ((IEnumerable<T>)clone).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
