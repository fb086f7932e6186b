/*
 * Inbound interceptor that gives a command a polling expiry before its handler runs.
 */
using Nimbus.Interceptors.Inbound;
using Nimbus.PropertyInjection;
using Microsoft.ServiceBus.Messaging;
using MELSALIO.Nimbus.Contrib.MessageContracts;
using System;
using System.Threading.Tasks;

namespace MELSALIO.Nimbus.Contrib.Interceptors
{
	public class PollingExpirationAssigner : InboundInterceptor, IRequireDateTime
	{
		public Func<DateTimeOffset> UtcNow { get; set; }

		public override Task OnCommandHandlerExecuting<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage)
		{
			var s = busCommand as ISupportsPollingExpiration;
			if (s != null)
			{
				if (!s.PollingExpiresOnUtc.HasValue)
				{
					// Expiry is the injected clock plus the command's time to live, so a
					// ten-minute TTL expires ten minutes after this point. A value already present
					// is left alone.
					s.PollingExpiresOnUtc = UtcNow() + s.PollingTimeToLive;
				}
			}
			return Task.CompletedTask;
		}
	}
}
