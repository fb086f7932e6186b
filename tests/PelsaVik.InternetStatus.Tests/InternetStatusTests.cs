using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PelsaVik.InternetStatus;
using PelsaVik.InternetStatus.Contracts;
using Xunit;

namespace PelsaVik.InternetStatus.Tests
{
    public class InternetStatusTests
    {
        private class LoopbackStatusService : InternetStatusServiceBase
        {
            private readonly int _port;

            public LoopbackStatusService(int port) : base(null)
            {
                _port = port;
            }

            protected override Uri ProbeUri => new Uri($"http://127.0.0.1:{_port}/");
        }

        private static ConnectivityStatus FirstCheck(int port)
        {
            var service = new LoopbackStatusService(port);
            service.Startup();
            try
            {
                var watch = Stopwatch.StartNew();
                while (service.ConnectivityStatus == ConnectivityStatus.Unknown && watch.Elapsed < TimeSpan.FromSeconds(10))
                {
                    Thread.Sleep(20);
                }
                return service.ConnectivityStatus;
            }
            finally
            {
                service.Shutdown();
            }
        }

        [Fact]
        public void CanConnect_only_while_the_probed_port_accepts_connections()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            var open = FirstCheck(port);
            listener.Stop();
            var closed = FirstCheck(port);

            Assert.True(open.CanConnect());
            Assert.Equal(ConnectivityStatus.Offline, closed);
            Assert.False(closed.CanConnect());
        }
    }
}
