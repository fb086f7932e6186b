// Stand-in for Nimbus (package not served): the fluent configuration that builds a bus, and the
// type provider that finds its handlers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nimbus.DependencyResolution;
using Nimbus.Handlers;

namespace Nimbus.Configuration
{
    public class BusBuilder
    {
        public BusBuilderConfiguration Configure() => new BusBuilderConfiguration();
    }

    public class BusBuilderConfiguration
    {
        internal string ConnectionString;
        internal string ApplicationName;
        internal string InstanceName;
        internal ITypeProvider TypeProvider;
        internal TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);
        internal TimeSpan DefaultMessageLockDuration = TimeSpan.FromSeconds(30);
        internal IDependencyResolver DependencyResolver;
        internal ILogger Logger = new NullLogger();
        internal Type[] InboundInterceptorTypes = new Type[0];
        internal Type[] OutboundInterceptorTypes = new Type[0];
        internal LargeMessageStorageConfiguration LargeMessageStorage = new LargeMessageStorageConfiguration();

        public BusBuilderConfiguration WithConnectionString(string connectionString) => Set(() => ConnectionString = connectionString);

        /// <summary>Competing handlers of one application share a subscription named after it.</summary>
        public BusBuilderConfiguration WithNames(string applicationName, string instanceName) =>
            Set(() => (ApplicationName, InstanceName) = (applicationName, instanceName));

        public BusBuilderConfiguration WithTypesFrom(ITypeProvider typeProvider) => Set(() => TypeProvider = typeProvider);

        /// <summary>How long a publish may take.</summary>
        public BusBuilderConfiguration WithDefaultTimeout(TimeSpan timeout) => Set(() => DefaultTimeout = timeout);

        /// <summary>How long a received message stays locked to its receiver before it is delivered again.</summary>
        public BusBuilderConfiguration WithDefaultMessageLockDuration(TimeSpan lockDuration) => Set(() => DefaultMessageLockDuration = lockDuration);

        public BusBuilderConfiguration WithDependencyResolver(IDependencyResolver dependencyResolver) => Set(() => DependencyResolver = dependencyResolver);

        public BusBuilderConfiguration WithLogger(ILogger logger) => Set(() => Logger = logger);

        /// <summary>Interceptors around every handler, in the order given.</summary>
        public BusBuilderConfiguration WithGlobalInboundInterceptorTypes(params Type[] interceptorTypes) => Set(() => InboundInterceptorTypes = interceptorTypes);

        /// <summary>Interceptors around every publish, in the order given.</summary>
        public BusBuilderConfiguration WithGlobalOutboundInterceptorTypes(params Type[] interceptorTypes) => Set(() => OutboundInterceptorTypes = interceptorTypes);

        public BusBuilderConfiguration WithLargeMessageStorage(Func<LargeMessageStorageConfiguration, LargeMessageStorageConfiguration> configure) =>
            Set(() => LargeMessageStorage = configure(LargeMessageStorage));

        public Bus Build()
        {
            if (ConnectionString == null || ApplicationName == null || TypeProvider == null || DependencyResolver == null)
            {
                throw new InvalidOperationException("A bus needs a connection string, names, types and a dependency resolver.");
            }
            return new Bus(this);
        }

        private BusBuilderConfiguration Set(Action set)
        {
            set();
            return this;
        }

        private class NullLogger : ILogger
        {
            public void Debug(string format, params object[] args) { }
            public void Info(string format, params object[] args) { }
            public void Error(Exception exception, string format, params object[] args) { }
        }
    }

    /// <summary>
    /// A body larger than MaxSmallMessageSize bytes goes to the store (up to MaxLargeMessageSize);
    /// without a store every body goes on the bus.
    /// </summary>
    public class LargeMessageStorageConfiguration
    {
        internal ILargeMessageBodyStore Store;
        internal int MaxSmallMessageSize = 256 * 1024;
        internal int MaxLargeMessageSize = 10 * 1024 * 1024;

        public LargeMessageStorageConfiguration WithLargeMessageBodyStore(ILargeMessageBodyStore store)
        {
            Store = store;
            return this;
        }

        public LargeMessageStorageConfiguration WithMaxSmallMessageSize(int bytes)
        {
            MaxSmallMessageSize = bytes;
            return this;
        }

        public LargeMessageStorageConfiguration WithMaxLargeMessageSize(int bytes)
        {
            MaxLargeMessageSize = bytes;
            return this;
        }
    }
}

namespace Nimbus.Infrastructure
{
    /// <summary>Finds the concrete handler classes in the given assemblies.</summary>
    public class AssemblyScanningTypeProvider : ITypeProvider
    {
        private readonly Assembly[] _assemblies;

        public AssemblyScanningTypeProvider(params Assembly[] assemblies)
        {
            _assemblies = assemblies;
        }

        /// <summary>
        /// Only the concrete exported classes that implement IHandleCompetingEvent&lt;&gt; are
        /// found here, while the library's scanner also finds command, request, multicast and other
        /// handler kinds.
        /// </summary>
        public IEnumerable<Type> CompetingEventHandlerTypes => _assemblies
            .SelectMany(assembly => assembly.GetExportedTypes())
            .Where(type => type.IsClass && !type.IsAbstract && HandledEventTypes(type).Any());

        internal static IEnumerable<Type> HandledEventTypes(Type handlerType) => handlerType.GetInterfaces()
            .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandleCompetingEvent<>))
            .Select(i => i.GetGenericArguments()[0]);
    }
}
