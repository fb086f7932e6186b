/*
 * Combines several progress sources into one running total, raised as ProgressChanged and
 * forwarded to an optional parent. Each CreateProgressCallback call adds a slot. A value reported
 * through that callback replaces its slot, and all slots are then summed under a lock. Values
 * passed directly to IProgress.Report are instead added to a separate running sum.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PelsaVik.Services.Common.SDK
{
    using System.Linq;

    public class AggregatingProgress : IProgress<long>
    {
        private readonly IProgress<long> _parent;
        private readonly object _padlock = new object();
        private readonly List<long> _slots = new List<long>();
        private int _childIndex;
        private long _sum;


        public AggregatingProgress()
        {
            _sum = 0;
            // Starts at -1 so the first Interlocked.Increment hands out index 0, which matches the
            // first slot added.
            _childIndex = -1;
        }

        public AggregatingProgress(IProgress<long> parent) : this()
        {
            _parent = parent;
        }

        void IProgress<long>.Report(long value)
        {
            var sum = Interlocked.Add(ref _sum, value);
            OnProgressChanged(sum);
        }


        public event EventHandler<long> ProgressChanged;

        protected virtual void OnProgressChanged(long e)
        {
            ProgressChanged?.Invoke(this, e);

            _parent?.Report(e);
        }

        public Progress<long> CreateProgressCallback()
        {
            var index = Interlocked.Increment(ref _childIndex);
            lock (_padlock)
            {
                _slots.Add(0);
            }

            return new Progress<long>(Callback(index));
        }

        private Action<long> Callback(int index)
        {
            return value =>
            {
                long sum;
                lock (_padlock)
                {
                    _slots[index] = value;
                    sum = _slots.Sum();
                }
                OnProgressChanged(sum);
            };
        }
    }
}
