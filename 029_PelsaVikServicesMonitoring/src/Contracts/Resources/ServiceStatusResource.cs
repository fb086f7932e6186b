/*
 * The JSON body of one service status report, with each property's name set explicitly.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace PelsaVik.Services.Monitoring.Contracts.Resources
{
    /// <summary>
    /// One status report of a running service instance.
    /// </summary>
    public class ServiceStatusResource
    {
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        [JsonProperty("serverName")]
        public string ServerName { get; set; }

        [JsonProperty("version"), JsonConverter(typeof(VersionConverter))]
        public Version Version { get; set; }

        /// <summary>
        /// Holds any further JSON object as given, without a fixed shape.
        /// </summary>
        [JsonProperty("properties")]
        public JObject Properties { get; set; }
    }
}
