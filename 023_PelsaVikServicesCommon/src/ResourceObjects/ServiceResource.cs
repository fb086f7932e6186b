/*
 * Service discovery entry: name, Auth0 app client id (omitted when null), Auth0 API identifier and
 * base URL. Entries are matched by Name.
 */
using System;
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    public class ServiceResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("auth0AppClientId", NullValueHandling = NullValueHandling.Ignore)]
        public string Auth0AppClientId { get; set; }
        [JsonProperty("auth0ApiIdentifier")]
        public string Auth0ApiIdentifier { get; set; }
        [JsonProperty("url")]
        public Uri Url { get; set; }
    }
}
