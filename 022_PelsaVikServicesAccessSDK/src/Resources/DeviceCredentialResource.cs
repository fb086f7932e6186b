/*
 * JSON resource describing one device credential: its id, its device name and device id, a type
 * string and the owning user's id.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Resources
{
    public class DeviceCredentialResource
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
    }
}
