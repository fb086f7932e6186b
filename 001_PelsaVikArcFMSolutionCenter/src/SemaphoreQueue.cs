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
            // The continuation completes the oldest queued source, not this call's own, so
            // whichever semaphore wait finishes first releases the earliest caller.
            _semaphore.WaitAsync(milliseconds).ContinueWith(t =>
            {
                if (_queue.TryDequeue(out var result))
                {
                    if (t.IsFaulted)
                    {
                        result.SetException(t.Exception);
                    }
                    else
                    {
                        if (t.Result)
                        {
                            result.SetResult(true);
                        }
                        else
                        {
                            // A timeout is reported to the waiter at the head of the queue, which
                            // may not be the call that timed out.
                            result.SetException(new TimeoutException("Semaphore took too long to resolve"));
                        }
                    }
                }
            });
            return taskCompletion.Task;
        }

        public void Release()
        {
            _semaphore.Release();
        }

        public int CurrentCount => _semaphore.CurrentCount;
    }
}
