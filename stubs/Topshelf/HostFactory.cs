// Stand-in for Topshelf (package not served), a plain host: it runs the service in the console, starts
// it, waits for Ctrl-C or SIGTERM, then stops it.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Topshelf
{
    public interface ServiceControl
    {
        bool Start(HostControl hostControl);

        bool Stop(HostControl hostControl);
    }

    /// <summary>What a service may ask of its host.</summary>
    public interface HostControl
    {
    }

    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceControlRequestFailed = 1067
    }

    public class HostConfigurator
    {
        internal Func<ServiceControl> ServiceFactory;

        public HostConfigurator Service<T>() where T : class, ServiceControl, new()
        {
            ServiceFactory = () => new T();
            return this;
        }
    }

    public static class HostFactory
    {
        /// <summary>
        /// Unlike Topshelf, which reads the command line and can install the service or run it
        /// under the Windows service manager, this stub ignores any arguments and always runs the
        /// service in the console.
        /// </summary>
        public static TopshelfExitCode Run(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            var service = configurator.ServiceFactory?.Invoke() ?? throw new InvalidOperationException("No service was configured.");
            var host = new ConsoleHost();
            var stopRequested = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop))
            {
                try
                {
                    if (!service.Start(host))
                    {
                        Console.Error.WriteLine("The service did not start.");
                        return TopshelfExitCode.ServiceControlRequestFailed;
                    }
                    Console.WriteLine("The service is running; press Ctrl-C to stop it.");
                    stopRequested.Wait();
                    return service.Stop(host) ? TopshelfExitCode.Ok : TopshelfExitCode.ServiceControlRequestFailed;
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                    return TopshelfExitCode.AbnormalExit;
                }
            }

            void Stop(PosixSignalContext context)
            {
                context.Cancel = true;
                stopRequested.Set();
            }
        }

        private class ConsoleHost : HostControl
        {
        }
    }
}
