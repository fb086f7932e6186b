/*
 * Raises the static Hide event whenever a task is handed in, queues that task, and lets a
 * background loop await queued tasks in order before raising the static Show event. A
 * ManualResetEvent wakes the loop when work arrives and is reset once the queue is empty. Hide and
 * Show are shared by every instance.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Desktop.JsonEditor.Services
{
    public interface IWebViewVisibilityManager
    {
        void HideWhile(Task taskToWatch);
    }

    public class WebViewVisibilityManagerBase : IWebViewVisibilityManager
    {
        public static event EventHandler Hide;
        public static event EventHandler Show;

        #region Private members

        /// <summary>
        /// Set by HideWhile to wake the loop, and reset after a drain so that WaitOne blocks again.
        /// </summary>
        private ManualResetEvent triggerWatch = new ManualResetEvent(false);
        private readonly ConcurrentQueue<Task> _watch = new ConcurrentQueue<Task>();

        #endregion Private members

        public WebViewVisibilityManagerBase()
        {
            // Each instance starts its own endless loop on the thread pool.
            Task.Run(() => WatchQueue());
        }

        private async Task WatchQueue()
        {
            while (true)
            {
                triggerWatch.WaitOne();

                while (_watch.TryDequeue(out var task))
                {
                    // A faulted or cancelled task counts as finished, so the loop goes on and Show
                    // is still raised.
                    try
                    {
                        await task;
                    }
                    catch (Exception)
                    {
                    }
                }

                triggerWatch.Reset();

                // Show fires once per drained batch: two tasks handed in before the queue empties
                // give two Hide events but only one Show.
                Show?.Invoke(null, new EventArgs());
            }
        }

        public void HideWhile(Task taskToWatch)
        {
            Hide?.Invoke(null, new EventArgs());

            _watch.Enqueue(taskToWatch);
            triggerWatch.Set();
        }
    }
}
