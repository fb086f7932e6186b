// Stand-in for Nimbus (package not served): the interfaces and small types its callers (020, 027)
// use, written from those callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nimbus.MessageContracts;

namespace Nimbus
{
    public interface IBus
    {
        Task Publish<TBusEvent>(TBusEvent busEvent) where TBusEvent : IBusEvent;
    }

    /// <summary>Keeps message bodies too large for the bus; the message carries the returned id instead.</summary>
    public interface ILargeMessageBodyStore
    {
        Task<string> Store(string messageId, byte[] messageBodyBytes, DateTimeOffset expiresAfter);

        Task<byte[]> Retrieve(string blobId);

        Task Delete(string blobId);
    }

    /// <summary>Names the message properties the bus sets.</summary>
    public static class MessagePropertyKeys
    {
        /// <summary>The large-message store's id of the body, on a message whose body is kept there.</summary>
        public const string LargeBodyBlobIdentifier = "LargeBodyBlobIdentifier";
    }

    /// <summary>The handler types the bus serves.</summary>
    public interface ITypeProvider
    {
        IEnumerable<Type> CompetingEventHandlerTypes { get; }
    }

    public interface ILogger
    {
        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Error(Exception exception, string format, params object[] args);
    }
}

namespace Nimbus.MessageContracts.ControlMessages
{
    public class HeartbeatEvent : IBusEvent
    {
    }
}

namespace Nimbus.Handlers
{
    /// <summary>
    /// Handles an event once per application: the instances of one application compete for each
    /// event on one subscription.
    /// </summary>
    public interface IHandleCompetingEvent<TBusEvent> where TBusEvent : IBusEvent
    {
        Task Handle(TBusEvent busEvent);
    }

    public interface ILongRunningTask
    {
        bool IsAlive { get; }
    }
}

namespace Nimbus.PropertyInjection
{
    /// <summary>The bus sets Bus on each handler and interceptor that asks for it.</summary>
    public interface IRequireBus
    {
        IBus Bus { get; set; }
    }

    /// <summary>The bus sets UtcNow (the clock) on each handler and interceptor that asks for it.</summary>
    public interface IRequireDateTime
    {
        Func<DateTimeOffset> UtcNow { get; set; }
    }
}

namespace Nimbus.ConcurrentCollections
{
    public class ThreadSafeLazy<T>
    {
        private readonly Lazy<T> _lazy;

        public ThreadSafeLazy(Func<T> valueFactory)
        {
            _lazy = new Lazy<T>(valueFactory, true);
        }

        public T Value => _lazy.Value;
    }
}

namespace Nimbus.DependencyResolution
{
    /// <summary>Builds handlers and interceptors; each message gets its own scope.</summary>
    public interface IDependencyResolver
    {
        /// <summary>A scope in which the given instances resolve by the given types.</summary>
        IDependencyResolverScope CreateChildScope(IDictionary<Type, object> instances);
    }

    public interface IDependencyResolverScope : IDisposable
    {
        object Resolve(Type type);
    }
}

namespace Nimbus.Configuration.Settings
{
    /// <summary>How many times a message is delivered before it is given up on (5 unless set).</summary>
    public class MaxDeliveryAttemptSetting
    {
        public int Value { get; set; } = 5;

        public override string ToString() => Value.ToString();
    }
}
