/*
 * Outbound interceptor that writes a debug entry through the LogExtensions helpers before each
 * command, event, request or multicast request is sent. It then hands the call on to the base
 * interceptor and returns that Task. Heartbeat events are not logged.
 */
using Common.Logging;
using Nimbus;
using Nimbus.Interceptors.Outbound;
using Nimbus.MessageContracts;
using Nimbus.MessageContracts.ControlMessages;
using Microsoft.ServiceBus.Messaging;
using System.Threading.Tasks;
using MELSALIO.Nimbus.Contrib.Extensions;

namespace MELSALIO.Nimbus.Contrib.Interceptors
{
	public class LoggingOutboundInterceptor : OutboundInterceptor
	{
		private readonly ILog _log;

		public LoggingOutboundInterceptor(ILog log)
		{
			_log = log;
		}

		public override Task OnCommandSending<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage)
		{
			_log.Sending(busCommand);
			// Logging comes before this call, so the entry is written even if the base step fails.
			return base.OnCommandSending(busCommand, brokeredMessage);
		}

		public override Task OnEventPublishing<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage)
		{
			// HeartbeatEvent messages are skipped, while other events are logged and all of them
			// still reach the base call.
			if (!(busEvent is HeartbeatEvent))
			{
				_log.Publishing(busEvent);
			}
			return base.OnEventPublishing(busEvent, brokeredMessage);
		}

		public override Task OnMulticastRequestSending<TBusRequest, TBusResponse>(IBusMulticastRequest<TBusRequest, TBusResponse> busRequest, BrokeredMessage brokeredMessage)
		{
			_log.Requesting(busRequest);
			return base.OnMulticastRequestSending(busRequest, brokeredMessage);
		}

		public override Task OnRequestSending<TBusRequest, TBusResponse>(IBusRequest<TBusRequest, TBusResponse> busRequest, BrokeredMessage brokeredMessage)
		{
			_log.Requesting(busRequest);
			return base.OnRequestSending(busRequest, brokeredMessage);
		}
	}
}
