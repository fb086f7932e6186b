// Stand-in for Nimbus (package not served): the interceptors the bus calls around sending and
// handling; each member does nothing unless overridden.
using System;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using Nimbus.MessageContracts;

namespace Nimbus.Interceptors.Inbound
{
    /// <summary>
    /// This stub has no hooks for request or multicast request handlers, which Nimbus's inbound
    /// interceptor also offers.
    /// </summary>
    public abstract class InboundInterceptor
    {
        public virtual Task OnCommandHandlerExecuting<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage) where TBusCommand : IBusCommand
            => Task.CompletedTask;

        public virtual Task OnCommandHandlerError<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage, Exception exception) where TBusCommand : IBusCommand
            => Task.CompletedTask;

        public virtual Task OnEventHandlerExecuting<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage) where TBusEvent : IBusEvent
            => Task.CompletedTask;

        public virtual Task OnEventHandlerSuccess<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage) where TBusEvent : IBusEvent
            => Task.CompletedTask;

        public virtual Task OnEventHandlerError<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage, Exception exception) where TBusEvent : IBusEvent
            => Task.CompletedTask;
    }
}

namespace Nimbus.Interceptors.Outbound
{
    public abstract class OutboundInterceptor
    {
        public virtual Task OnCommandSending<TBusCommand>(TBusCommand busCommand, BrokeredMessage brokeredMessage) where TBusCommand : IBusCommand
            => Task.CompletedTask;

        public virtual Task OnEventPublishing<TBusEvent>(TBusEvent busEvent, BrokeredMessage brokeredMessage) where TBusEvent : IBusEvent
            => Task.CompletedTask;

        public virtual Task OnMulticastRequestSending<TBusRequest, TBusResponse>(IBusMulticastRequest<TBusRequest, TBusResponse> busRequest, BrokeredMessage brokeredMessage)
            where TBusRequest : IBusMulticastRequest<TBusRequest, TBusResponse>
            where TBusResponse : IBusMulticastResponse
            => Task.CompletedTask;

        public virtual Task OnRequestSending<TBusRequest, TBusResponse>(IBusRequest<TBusRequest, TBusResponse> busRequest, BrokeredMessage brokeredMessage)
            where TBusRequest : IBusRequest<TBusRequest, TBusResponse>
            where TBusResponse : IBusResponse
            => Task.CompletedTask;
    }
}
