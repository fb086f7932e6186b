// Stand-in for Nimbus (package not served): the bus. It publishes each event to the topic named after
// the event's type, and delivers each message of its application's subscriptions to the competing
// handler resolved for it, through the inbound interceptors; a message is completed when handled and
// abandoned (so delivered again, with a higher DeliveryCount) when not, unless an interceptor settled it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ServiceBus.Messaging;
using Newtonsoft.Json;
using Nimbus.Configuration;
using Nimbus.Configuration.Settings;
using Nimbus.DependencyResolution;
using Nimbus.Handlers;
using Nimbus.Infrastructure;
using Nimbus.Interceptors.Inbound;
using Nimbus.Interceptors.Outbound;
using Nimbus.MessageContracts;
using Nimbus.PropertyInjection;

namespace Nimbus
{
    public class Bus : IBus
    {
        private static readonly TimeSpan ReceiveWaitTime = TimeSpan.FromSeconds(20);

        private readonly BusBuilderConfiguration _configuration;
        private readonly MessagingFactory _factory;
        private readonly MaxDeliveryAttemptSetting _maxDeliveryAttempts = new MaxDeliveryAttemptSetting();
        private CancellationTokenSource _stopping;
        private Task[] _receivers = new Task[0];

        internal Bus(BusBuilderConfiguration configuration)
        {
            _configuration = configuration;
            _factory = MessagingFactory.CreateFromConnectionString(configuration.ConnectionString);
        }

        /// <summary>Creates the application's subscription to each handled event and starts receiving from them.</summary>
        public async Task Start()
        {
            // This stub subscribes to and receives only competing event handlers, unlike Nimbus,
            // which also receives commands, requests and multicast events.
            var handlers = _configuration.TypeProvider.CompetingEventHandlerTypes
                .SelectMany(handlerType => AssemblyScanningTypeProvider.HandledEventTypes(handlerType).Select(eventType => (eventType, handlerType)))
                .ToList();
            foreach (var (eventType, _) in handlers)
            {
                await _factory.CreateSubscriptionAsync(TopicPath(eventType), _configuration.ApplicationName, _configuration.DefaultMessageLockDuration).ConfigureAwait(false);
            }
            var stopping = _stopping = new CancellationTokenSource();
            var deliver = typeof(Bus).GetMethod(nameof(DeliverAsync), BindingFlags.Instance | BindingFlags.NonPublic);
            _receivers = handlers.Select(handler => Task.Run(() => ReceiveAsync(handler.eventType,
                message => (Task)deliver.MakeGenericMethod(handler.eventType).Invoke(this, new object[] { message, handler.handlerType }),
                stopping.Token))).ToArray();
            _configuration.Logger.Info("Bus {0}.{1} started", _configuration.ApplicationName, _configuration.InstanceName);
        }

        /// <summary>Stops receiving; a message being handled is finished first.</summary>
        public async Task Stop()
        {
            _stopping?.Cancel();
            await Task.WhenAll(_receivers).ConfigureAwait(false);
            _configuration.Logger.Info("Bus {0}.{1} stopped", _configuration.ApplicationName, _configuration.InstanceName);
        }

        public async Task Publish<TBusEvent>(TBusEvent busEvent) where TBusEvent : IBusEvent
        {
            var body = JsonConvert.SerializeObject(busEvent);
            var bytes = Encoding.UTF8.GetBytes(body);
            var largeMessages = _configuration.LargeMessageStorage;
            BrokeredMessage message;
            if (largeMessages.Store != null && bytes.Length > largeMessages.MaxSmallMessageSize)
            {
                if (bytes.Length > largeMessages.MaxLargeMessageSize)
                {
                    throw new InvalidOperationException($"A message of {bytes.Length} bytes is larger than the largest allowed ({largeMessages.MaxLargeMessageSize}).");
                }
                message = new BrokeredMessage("");
                message.Properties[MessagePropertyKeys.LargeBodyBlobIdentifier] = await largeMessages.Store.Store(message.MessageId, bytes, default(DateTimeOffset)).ConfigureAwait(false);
            }
            else
            {
                message = new BrokeredMessage(body);
            }

            using (var scope = CreateScope())
            {
                foreach (var interceptor in Resolve<OutboundInterceptor>(scope, _configuration.OutboundInterceptorTypes))
                {
                    await interceptor.OnEventPublishing(busEvent, message).ConfigureAwait(false);
                }
            }
            var send = _factory.SendAsync(TopicPath(typeof(TBusEvent)), message);
            if (await Task.WhenAny(send, Task.Delay(_configuration.DefaultTimeout)).ConfigureAwait(false) != send)
            {
                throw new TimeoutException($"Publishing {typeof(TBusEvent).Name} took longer than {_configuration.DefaultTimeout}.");
            }
            await send.ConfigureAwait(false);
        }

        private async Task ReceiveAsync(Type eventType, Func<BrokeredMessage, Task> deliver, CancellationToken stopping)
        {
            while (!stopping.IsCancellationRequested)
            {
                try
                {
                    var message = await _factory.ReceiveAsync(TopicPath(eventType), _configuration.ApplicationName, ReceiveWaitTime, stopping).ConfigureAwait(false);
                    if (message != null)
                    {
                        await deliver(message).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException) when (stopping.IsCancellationRequested)
                {
                }
                catch (Exception exception)
                {
                    _configuration.Logger.Error(exception, "Receiving {0} failed", eventType.Name);
                    await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                }
            }
        }

        private async Task DeliverAsync<TBusEvent>(BrokeredMessage message, Type handlerType) where TBusEvent : IBusEvent
        {
            using (var scope = CreateScope())
            {
                var interceptors = Resolve<InboundInterceptor>(scope, _configuration.InboundInterceptorTypes).ToList();
                // A body that cannot be read or deserialized fails like a handler: the interceptors see a null event.
                var busEvent = default(TBusEvent);
                try
                {
                    var body = message.Properties.TryGetValue(MessagePropertyKeys.LargeBodyBlobIdentifier, out var blobId)
                        ? Encoding.UTF8.GetString(await _configuration.LargeMessageStorage.Store.Retrieve((string)blobId).ConfigureAwait(false))
                        : message.Body;
                    busEvent = JsonConvert.DeserializeObject<TBusEvent>(body);
                    _configuration.Logger.Debug("Delivering {0} {1} (delivery {2})", typeof(TBusEvent).Name, message.MessageId, message.DeliveryCount);
                    foreach (var interceptor in interceptors)
                    {
                        await interceptor.OnEventHandlerExecuting(busEvent, message).ConfigureAwait(false);
                    }
                    await ((IHandleCompetingEvent<TBusEvent>)Inject(scope.Resolve(handlerType))).Handle(busEvent).ConfigureAwait(false);
                    foreach (var interceptor in interceptors)
                    {
                        await interceptor.OnEventHandlerSuccess(busEvent, message).ConfigureAwait(false);
                    }
                    await message.CompleteAsync().ConfigureAwait(false);
                    _configuration.Logger.Debug("Handled {0} {1}", typeof(TBusEvent).Name, message.MessageId);
                }
                catch (Exception exception)
                {
                    _configuration.Logger.Error(exception, "Handling {0} {1} failed (delivery {2})", typeof(TBusEvent).Name, message.MessageId, message.DeliveryCount);
                    foreach (var interceptor in interceptors)
                    {
                        await interceptor.OnEventHandlerError(busEvent, message, exception).ConfigureAwait(false);
                    }
                    try
                    {
                        await message.AbandonAsync().ConfigureAwait(false);
                    }
                    catch (InvalidOperationException)
                    {
                        // An interceptor settled it already (dead-lettered it).
                    }
                }
            }
        }

        /// <summary>A scope in which the bus and its settings resolve too.</summary>
        private IDependencyResolverScope CreateScope() => _configuration.DependencyResolver.CreateChildScope(new Dictionary<Type, object>
        {
            [typeof(IBus)] = this,
            [typeof(MaxDeliveryAttemptSetting)] = _maxDeliveryAttempts
        });

        private IEnumerable<T> Resolve<T>(IDependencyResolverScope scope, IEnumerable<Type> types) =>
            types.Select(type => (T)Inject(scope.Resolve(type))).ToList();

        /// <summary>Sets what the target asks for through the PropertyInjection interfaces.</summary>
        private object Inject(object target)
        {
            if (target is IRequireBus requireBus)
            {
                requireBus.Bus = this;
            }
            if (target is IRequireDateTime requireDateTime)
            {
                requireDateTime.UtcNow = () => DateTimeOffset.UtcNow;
            }
            return target;
        }

        private static string TopicPath(Type eventType) => eventType.FullName.ToLowerInvariant();
    }
}
