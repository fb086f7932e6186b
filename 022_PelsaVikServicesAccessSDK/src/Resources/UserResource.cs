/*
 * Hypermedia resource for a user, with named JSON fields for id, email, groups, roles, alias,
 * username, name, picture, tenant id and connection name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.SDK.Resources
{
    public class UserResource : HypermediaResource
    {
        /// <summary>
        /// JsonExtensionData gathers any JSON properties not mapped below into this dictionary when
        /// reading, and writes them back out when serializing, so unknown attributes survive a
        /// round trip.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> CustomAttributes { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        [JsonProperty("roles")]
        public string[] Roles { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("picture")]
        public string Picture { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("connectionName")]
        public string ConnectionName { get; set; }

        public override string LinkId
        {
            // The user id doubles as the link id.
            get { return Id; }
        }
    }
}
