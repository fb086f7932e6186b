/*
 * Sends one status report as a JSON PUT to the relative path api/v1/serviceStatus and reads the
 * reply back as a ServiceStatusResource.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Monitoring.Contracts.Resources;

namespace PelsaVik.Services.Monitoring.SDK.Operations
{
    /// <summary>
    /// Reports service status (PUT api/v1/serviceStatus).
    /// </summary>
    public class ServiceStatusOperations
    {
        const string Api = "api/v1/serviceStatus";
        readonly MonitoringServiceClient _client;

        public ServiceStatusOperations(MonitoringServiceClient client)
        {
            _client = client;
        }

        public Task<ServiceStatusResource> UpdateAsync(ServiceStatusResource status)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, Api)
            {
                Content = new StringContent(JsonConvert.SerializeObject(status), Encoding.UTF8, "application/json")
            };
            // A new HttpRequestMessage is built on each call because HttpClient refuses to send
            // the same message twice; SendAsync and ReadContentAsync come from the client base and
            // its extensions.
            return _client.SendAsync(request).ReadContentAsync<ServiceStatusResource>();
        }
    }
}
