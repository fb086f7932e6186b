/*
 * Json.NET shape for a credential tied to a user's device, with camelCase keys; it is linked by
 * its own Id, not the DeviceId or UserId.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class DeviceCredentialResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        public override string LinkId => Id;
    }
}
