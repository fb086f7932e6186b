/*
 * Blocks until an async function's result is ready, starting it on the thread pool so its
 * continuations never need the caller's synchronization context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Redlining.SDK
{
    internal static class Synchronously
    {
        public static T Invoke<T>(Func<Task<T>> fn)
        {
            return Task.Factory.StartNew(s => ((Func<Task<T>>)s)(), fn, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
        }
    }
}
