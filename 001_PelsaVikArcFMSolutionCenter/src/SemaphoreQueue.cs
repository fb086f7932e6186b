using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;


namespace PelsaVik.ArcFMSolutionCenter
{
    /// <summary>
    /// A class that allows callers to await until a semaphore has been retrieved.
    /// Waiters are released in first in, first out order.
    /// </summary>
    class SemaphoreQueue
    {
        private readonly SemaphoreSlim _semaphore;
        private readonly ConcurrentQueue<TaskCompletionSource<bool>> _queue = new ConcurrentQueue<TaskCompletionSource<bool>>();

        public SemaphoreQueue(int initialCount)
        {
            _semaphore = new SemaphoreSlim(initialCount);
        }

        public SemaphoreQueue(int initialCount, int maxCount)
        {
            _semaphore = new SemaphoreSlim(initialCount, maxCount);
        }

        public void Wait()
        {
            WaitAsync().Wait();
        }

        public Task WaitAsync(TimeSpan timeSpan)
        {
            // Fractions of a millisecond are dropped; a span of -1 ms waits forever.
            return WaitAsync((int) timeSpan.TotalMilliseconds);
        }

        public Task WaitAsync(int milliseconds = Timeout.Infinite)
        {
            var taskCompletion = new TaskCompletionSource<bool>();
            _queue.Enqueue(taskCompletion);
            // A granted wait completes the oldest source still waiting, so callers are released in
            // the order they came; a wait that fails or times out completes its own source, which a
            // later grant then passes over.
            _semaphore.WaitAsync(milliseconds).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    taskCompletion.TrySetException(t.Exception);
                }
                else if (t.Result)
                {
                    GrantOldest();
                }
                else if (!taskCompletion.TrySetException(new TimeoutException("Semaphore took too long to resolve")))
                {
                    // A later wait's grant reached this source before its timeout did, so the
                    // waiter that grant was meant for waits again.
                    _semaphore.WaitAsync().ContinueWith(_ => GrantOldest());
                }
            });
            return taskCompletion.Task;
        }

        private void GrantOldest()
        {
            while (_queue.TryDequeue(out var result) && !result.TrySetResult(true))
            {
            }
        }

        public void Release()
        {
            _semaphore.Release();
        }

        public int CurrentCount => _semaphore.CurrentCount;
    }
}
