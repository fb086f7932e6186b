using Nimbus;
using Nimbus.MessageContracts;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable CheckNamespace

namespace MELSALIO.Nimbus.Contrib.Extensions
{
	/// <summary>
	/// An experimental quick and dirty extension for publishing in a blocking, synchronous manner
	/// </summary>
	public static class BusExtensions
	{
		public static void PublishSync<TBusEvent>(this IBus bus, TBusEvent @event)
			where TBusEvent : IBusEvent
		{
			// Runs Publish on the default scheduler so blocking here does not capture a
			// synchronization context; Unwrap waits for the inner publish task, and GetResult
			// rethrows its exception unwrapped.
			Task
				.Factory
				.StartNew(self => ((IBus)self).Publish(@event), bus, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
				.Unwrap()
				.GetAwaiter().GetResult();
		}
	}
}
