// Stand-in for Clowd.Squirrel's Squirrel.SimpleSplat: the service locator where a host registers the
// loggers Squirrel writes to (ILogManager, ILogger, IFullLogger). The last registration of a type wins.
using System;
using System.Collections.Concurrent;

namespace Squirrel.SimpleSplat
{
    public enum LogLevel
    {
        Debug = 1,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface ILogger
    {
        LogLevel Level { get; set; }

        void Write(string message, LogLevel logLevel);
    }

    public interface IFullLogger : ILogger
    {
        void Debug(string message);

        void Info(string message);

        void Error(string message);
    }

    public interface ILogManager
    {
        IFullLogger GetLogger(Type type);
    }

    public interface IMutableDependencyResolver
    {
        void Register(Func<object> factory, Type serviceType, string contract = null);

        object GetService(Type serviceType, string contract = null);
    }

    public static class SquirrelLocator
    {
        private static readonly Resolver Instance = new Resolver();

        public static IMutableDependencyResolver CurrentMutable => Instance;

        public static IMutableDependencyResolver Current => Instance;

        private sealed class Resolver : IMutableDependencyResolver
        {
            private readonly ConcurrentDictionary<(Type, string), Func<object>> _factories = new ConcurrentDictionary<(Type, string), Func<object>>();

            public void Register(Func<object> factory, Type serviceType, string contract = null)
            {
                _factories[(serviceType, contract ?? "")] = factory;
            }

            public object GetService(Type serviceType, string contract = null)
            {
                return _factories.TryGetValue((serviceType, contract ?? ""), out var factory) ? factory() : null;
            }
        }
    }

    /// <summary>The logger of the registered ILogManager for a type, or none when no manager is registered.</summary>
    internal static class Logs
    {
        public static IFullLogger For(Type type)
        {
            return (SquirrelLocator.Current.GetService(typeof(ILogManager)) as ILogManager)?.GetLogger(type);
        }
    }
}
