/*
 * Adapts Topshelf's synchronous start and stop calls to async overrides by running each one to
 * completion on a Nito AsyncEx context, blocking the calling host thread meanwhile.
 */
using System.Threading.Tasks;
using Nito.AsyncEx;
using Topshelf;

namespace PelsaVik.Redlining.WinService.Infrastructure
{
    public abstract class AsyncServiceControl : ServiceControl
    {
        protected abstract Task<bool> StartAsync(HostControl hostControl);

        protected abstract Task<bool> StopAsync(HostControl hostControl);

        public bool Start(HostControl hostControl)
        {
            return AsyncContext.Run(() => StartAsync(hostControl));
        }

        public bool Stop(HostControl hostControl)
        {
            return AsyncContext.Run(() => StopAsync(hostControl));
        }
    }
}
