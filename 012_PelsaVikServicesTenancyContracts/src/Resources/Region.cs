/*
 * Region entry of a tenant; each field is dropped from serialized JSON when null, so a region with
 * only RegionId set writes a single regionId key.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Resources
{
    using Newtonsoft.Json;

    public class Region
    {
        [JsonProperty("regionId", NullValueHandling = NullValueHandling.Ignore)]
        public string RegionId { get; set; }

        [JsonProperty("appGateWay", NullValueHandling = NullValueHandling.Ignore)]
        public string AppGateWay { get; set; }

        [JsonProperty("ipAddress", NullValueHandling = NullValueHandling.Ignore)]
        public string IPAddress { get; set; }
    }
}
