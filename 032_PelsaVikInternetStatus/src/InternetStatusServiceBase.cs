/*
 * Publishes the latest reachability result through ConnectivityStatus, refreshed by a thread-pool
 * timer. Startup and Shutdown share _sync to create or dispose that single timer. Each tick calls
 * Check, which probes and stores the result.
 */
using System;
using System.Configuration;
using System.Net.Sockets;
using System.Threading;
using Common.Logging;
using PelsaVik.InternetStatus.Contracts;

namespace PelsaVik.InternetStatus
{
    /// <summary>
    /// Checks reachability at once on Startup and then every CheckInterval, by opening a TCP
    /// connection to the host and port of ProbeUri (the host's appSettings
    /// "InternetStatus.ProbeUrl", else a public test page); the connection must be made within
    /// ProbeTimeout.
    /// </summary>
    public abstract class InternetStatusServiceBase : IInternetStatusService
    {
        private const string DefaultProbeUrl = "http://www.msftconnecttest.com/";

        private readonly object _sync = new object();
        private Timer _timer;
        /// <summary>
        /// Volatile so a reader on another thread sees the value the timer callback last wrote; no
        /// lock guards it.
        /// </summary>
        private volatile ConnectivityStatus _connectivityStatus = ConnectivityStatus.Unknown;

        /// <summary>
        /// A null log writes to this type's own logger.
        /// </summary>
        protected InternetStatusServiceBase(ILog log)
        {
            Log = log ?? LogManager.GetLogger(GetType());
        }

        protected ILog Log { get; }

        /// <summary>
        /// Built anew on each read, so the appSettings entry is looked up on every use.
        /// </summary>
        protected virtual Uri ProbeUri => new Uri(ConfigurationManager.AppSettings["InternetStatus.ProbeUrl"] ?? DefaultProbeUrl);

        protected virtual TimeSpan CheckInterval => TimeSpan.FromSeconds(30);

        protected virtual TimeSpan ProbeTimeout => TimeSpan.FromSeconds(5);

        public ConnectivityStatus ConnectivityStatus => _connectivityStatus;

        public void Startup()
        {
            lock (_sync)
            {
                if (_timer == null)
                {
                    // Due time zero runs the first check at once. A second Startup while running
                    // does nothing. CheckInterval is read only here, when the timer is made.
                    _timer = new Timer(state => Check(), null, TimeSpan.Zero, CheckInterval);
                }
            }
        }

        public void Shutdown()
        {
            lock (_sync)
            {
                // A check already running is not waited for and may still store its result after
                // Shutdown returns.
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Check()
        {
            var status = Probe();
            // Logs only on a change: Unknown to Online logs once, and later Online results log
            // nothing.
            if (status != _connectivityStatus)
            {
                Log.Info($"Internet connectivity: {status} ({ProbeUri.DnsSafeHost}:{ProbeUri.Port})");
            }
            _connectivityStatus = status;
        }

        private ConnectivityStatus Probe()
        {
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(ProbeUri.DnsSafeHost, ProbeUri.Port);
                    // Wait returns false on timeout, giving Offline. A failed connect throws from
                    // Wait and is caught below.
                    return connect.Wait(ProbeTimeout) && client.Connected ? ConnectivityStatus.Online : ConnectivityStatus.Offline;
                }
            }
            catch (Exception e)
            {
                // GetBaseException unwraps the exception thrown by Wait so the socket error's own
                // message is logged.
                Log.Debug($"Internet connectivity check failed: {e.GetBaseException().Message}");
                return ConnectivityStatus.Offline;
            }
        }
    }
}
