/*
 * Hypermedia resource for an invitation, whose id is composed from the email and tenant id rather
 * than stored.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.SDK.Resources
{
    public class InvitationResource : HypermediaResource
    {
        [JsonProperty("id")]
        public string Id
        {
            get { return Email + '|' + TenantId;  }
        }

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
            // Links use the same composite id.
            get { return Id; }
        }
    }
}
