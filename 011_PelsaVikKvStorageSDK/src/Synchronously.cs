/*
 * Runs an async function on a thread-pool task and blocks until it finishes. Awaits inside it
 * don't resume on the caller's context, and GetResult rethrows the original exception unwrapped.
 */
using System.Threading.Tasks;

namespace PelsaVik.KvStorage.SDK
{
    using System;
	using System.Threading;
	using System.Threading.Tasks;

	internal static class Synchronously
	{
		public static T Invoke<T>(Func<Task<T>> fn)
		{
			return Task.Factory
				.StartNew(s => ((Func<Task<T>>)s)(), fn, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
				.Unwrap()
				.GetAwaiter()
				.GetResult();
		}
	}
}
