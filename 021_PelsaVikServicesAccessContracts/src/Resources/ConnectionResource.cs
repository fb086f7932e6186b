/*
 * Json.NET shape for a login connection, linked by its Id. Options, Realms and EnabledClients are
 * left out of the JSON when null, so a payload built without them sends no such keys.
 * IsDomainConnection is a plain bool, so it is always written, while ShowAsButton stays nullable
 * to tell "unset" apart from false. Options reuses the OAuthConnectionOptions type from the
 * parameters namespace, so the same shape serves both reads and requests.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Access.Contracts.Parameters;
using System.Diagnostics;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [DebuggerDisplay("{Name}")]
    public class ConnectionResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("is_domain_connection")]
        public bool IsDomainConnection { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("options", NullValueHandling = NullValueHandling.Ignore)]
        public OAuthConnectionOptions Options { get; set; }

        [JsonProperty("realms", NullValueHandling = NullValueHandling.Ignore)]
        public string[] Realms { get; set; }

        [JsonProperty("enabled_clients", NullValueHandling = NullValueHandling.Ignore)]
        public string[] EnabledClients { get; set; }

        [JsonProperty("show_as_button")]
        public bool? ShowAsButton { get; set; }

        public override string LinkId
        {
            get { return Id; }
        }
    }
}
