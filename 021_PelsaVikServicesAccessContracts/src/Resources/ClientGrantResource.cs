/*
 * Json.NET shape for a grant that ties a client id to an audience and a list of scopes. LinkId
 * returns the grant's own Id, not the ClientId, so one client may hold several grants, each linked
 * separately.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class ClientGrantResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("audience")]
        public string Audience { get; set; }

        [JsonProperty("scope")]
        public IEnumerable<string> Scope { get; set; }

        public override string LinkId => Id;
    }
}
