/*
 * Reports this service's status to the monitoring service every five minutes in a background loop
 * until it is stopped. The constructor captures the tenant, a server name and the Service Bus
 * endpoint once, and each report sends these together with the executing assembly's name and
 * version. Start launches the loop, and Stop cancels the shared token, which ends the wait between
 * reports. A failed report is logged and does not end the loop.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Newtonsoft.Json.Linq;
using PelsaVik.Redlining.WinService.Settings;
using PelsaVik.Services.Monitoring.Contracts.Resources;
using PelsaVik.Services.Monitoring.SDK;

namespace PelsaVik.Redlining.WinService
{
    public class ServiceStatusMonitor
    {
        private readonly ILog _log;
        private readonly IEnvironmentReader _environmentReader;
        private readonly MonitoringServiceClient _client;
        private readonly string _tenantId;
        private readonly string _serverName;
        private readonly string _serviceBusName;

        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public ServiceStatusMonitor(ILog log, IEnvironmentReader environmentReader, MonitoringServiceClient client)
        {
            _log = log;
            _environmentReader = environmentReader;
            _client = client;

            _tenantId = ConfigurationManager.AppSettings["OrganizationName"];
            // The two variables are joined with a dot, and TrimEnd drops the dot when the domain
            // is null; for example, "HOST" with no domain gives "HOST." and then "HOST".
            _serverName = $"{environmentReader.GetEnvironmentVariable("COMPUTERNAME")}.{environmentReader.GetEnvironmentVariable("USERDNSDOMAIN")}".TrimEnd('.');

            // Splits "Key=Value;Key=Value" into a dictionary. This throws if the setting is
            // missing, a key repeats, or a segment has no '=', and a trailing ';' produces such a
            // segment. A value that contains '=' is cut at its first '='.
            var connectionStringEntries = ConfigurationManager.AppSettings["Microsoft.ServiceBus.ConnectionString"].Split(';').Select(value => value.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]);
            // Throws KeyNotFoundException when there is no Endpoint entry, and key matching is
            // case-sensitive.
            _serviceBusName = connectionStringEntries["Endpoint"];
        }

        public void Start()
        {
            // RunReportingLoop is async void, so the task from Task.Run completes at the loop's
            // first await; the token only prevents the start if it is already cancelled.
            Task.Run(() => RunReportingLoop(), _cancellation.Token);
            _log.Debug("Service status monitor started");
        }

        /// <summary>
        /// As an async void method, anything escaping it reaches no caller, so both awaits in the
        /// loop are wrapped.
        /// </summary>
        private async void RunReportingLoop()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                try
                {
                    await ReportStatus();
                }
                catch (Exception exception)
                {
                    _log.Error("Error while trying to report status to monitoring service", exception);
                }

                try
                {
                    // Cancelling during this delay throws TaskCanceledException, which ends the
                    // loop at once and skips the rest of the wait.
                    await Task.Delay(TimeSpan.FromMinutes(5), _cancellation.Token);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }

            _log.Debug("Service status monitor stopped");
        }

        private Task ReportStatus()
        {
            var assemblyName = Assembly.GetExecutingAssembly().GetName();
            var status = new ServiceStatusResource
            {
                TenantId = _tenantId,
                ServiceName = assemblyName.Name,
                ServerName = _serverName,
                Version = assemblyName.Version,
                Properties = new JObject(new JProperty("serviceBusConnectionName", _serviceBusName))
            };

            return _client.ServiceStatus.UpdateAsync(status);
        }

        public void Stop()
        {
            _log.Debug("Service status monitor stopping");
            // A report already in flight is not cancelled; the loop exits at its next check or
            // delay.
            _cancellation.Cancel();
        }
    }
}
