/*
 * Json.NET shape for an invitation that names an email, target tenant, groups, service and
 * redirect URI. There is no stored id; Id is built as Email + "|" + TenantId, so Email "e" and
 * TenantId "t1" give "e|t1". A null Email gives "|t1". Id has no setter, so it is written out but
 * ignored when reading. The same derived string is used as LinkId.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class InvitationResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id => Email + "|" + TenantId;

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        [JsonProperty("redirectUri")]
        public string RedirectUri { get; set; }

        public override string LinkId
        {
            get { return Id; }
        }
    }
}
