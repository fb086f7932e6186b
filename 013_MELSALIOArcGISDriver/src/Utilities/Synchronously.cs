/*
 * Blocks the caller until an async function finishes, starting that function on the default
 * thread-pool scheduler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MELSALIO.ArcGIS.Driver.Utilities
{
	internal static class Synchronously
	{
		/// <summary>
		/// StartNew yields a task of a task. Unwrap flattens it, so GetResult returns T and
		/// rethrows the function's own exception.
		/// </summary>
		public static T Invoke<T>(Func<Task<T>> fn)
		{
			// see http://stackoverflow.com/questions/5095183/how-would-i-run-an-async-taskt-method-synchronously
			return (Task
				.Factory
				.StartNew(s => ((Func<Task<T>>)s)(),
					fn,
					CancellationToken.None,
					TaskCreationOptions.None,
					TaskScheduler.Default)
				.Unwrap())
				.GetAwaiter()
				.GetResult();
		}
	}
}
