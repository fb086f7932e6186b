/*
 * Points the status service's probe at a local TCP port through the host's appSettings and reads
 * the result of its first check, once while a listener accepts connections and once after it
 * stops. FirstCheck saves the setting, then refreshes the section so the new value replaces the
 * cached one, and waits for the status to leave Unknown before shutting the service down.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PelsaVik.InternetStatus.Contracts;
using Xunit;

namespace PelsaVik.InternetStatus.Tests
{
    public class InternetStatusTests
    {
        /// <summary>
        /// A concrete subclass built with a null argument, so the test runs the base class's own
        /// checking.
        /// </summary>
        private class StatusService : InternetStatusServiceBase
        {
            public StatusService() : base(null)
            {
            }
        }

        /// <summary>The first check of a service whose host's appSettings point its probe at the port.</summary>
        private static ConnectivityStatus FirstCheck(int port)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("InternetStatus.ProbeUrl");
            config.AppSettings.Settings.Add("InternetStatus.ProbeUrl", $"http://127.0.0.1:{port}/");
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            var service = new StatusService();
            service.Startup();
            try
            {
                var watch = Stopwatch.StartNew();
                // Polls every 20 ms; if no check finishes within 10 s, Unknown is returned and the
                // assertions fail.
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
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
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
