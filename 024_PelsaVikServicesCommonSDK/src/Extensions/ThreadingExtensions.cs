/*
 * Runs an async function on the thread pool and blocks for its result, so its awaits do not try to
 * resume on the blocked caller's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PelsaVik.Services.Common.SDK.Extensions
{
    public static class ThreadingExtensions
    {
        public static T Invoke<T>(Func<Task<T>> fn)
        {
            return Task.Factory.StartNew(s => ((Func<Task<T>>)s)(), fn, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
        }
    }
}
