/*
 * Monitoring service client built on ServiceClientBase with the given handler and config; its
 * status operations are created once and send through this client.
 */
using System.Net.Http;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Monitoring.SDK.Operations;

namespace PelsaVik.Services.Monitoring.SDK
{
    /// <summary>
    /// Client for the monitoring service.
    /// </summary>
    public class MonitoringServiceClient : ServiceClientBase
    {
        public ServiceStatusOperations ServiceStatus { get; }

        public MonitoringServiceClient(HttpMessageHandler handler, Config config) : base(handler, config)
        {
            ServiceStatus = new ServiceStatusOperations(this);
        }
    }
}
