// Stand-in for Nimbus.Unity (package not served): builds the bus's handlers and interceptors from a
// Unity container, one child container per message.
using System;
using System.Collections.Generic;
using Nimbus.Configuration;
using Nimbus.DependencyResolution;
using Unity;

namespace Nimbus.Unity.Configuration
{
    public static class BusBuilderConfigurationExtensions
    {
        /// <summary>
        /// Unity builds a concrete class that was never registered, so the type provider's handlers
        /// need no registration.
        /// </summary>
        public static BusBuilderConfiguration WithUnityDependencyResolver(this BusBuilderConfiguration configuration, ITypeProvider typeProvider, IUnityContainer container) =>
            configuration.WithDependencyResolver(new UnityDependencyResolver(container));

        private class UnityDependencyResolver : IDependencyResolver
        {
            private readonly IUnityContainer _container;

            public UnityDependencyResolver(IUnityContainer container)
            {
                _container = container;
            }

            public IDependencyResolverScope CreateChildScope(IDictionary<Type, object> instances)
            {
                var child = _container.CreateChildContainer();
                foreach (var instance in instances)
                {
                    child.RegisterInstance(instance.Key, instance.Value);
                }
                return new Scope(child);
            }
        }

        private class Scope : IDependencyResolverScope
        {
            private readonly IUnityContainer _container;

            public Scope(IUnityContainer container)
            {
                _container = container;
            }

            public object Resolve(Type type) => _container.Resolve(type);

            public void Dispose() => _container.Dispose();
        }
    }
}
