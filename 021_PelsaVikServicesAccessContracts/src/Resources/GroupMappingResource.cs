/*
 * Json.NET shape for a group mapping that links a group to roles and tenant ids, with an optional
 * role-to-mapping dictionary. The mapping has no separate id; Name is its LinkId, and the second
 * constructor only sets Name. Every collection is created empty by its initializer, so a new or
 * partially deserialized mapping holds empty collections rather than null, unless null is assigned
 * or sent explicitly.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Resources
{

    public class GroupMappingResource : HypermediaResource
    {
        public GroupMappingResource()
        {
        }

        public GroupMappingResource(string name)
        {
            Name = name;
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Keyed by string. Each value holds its own roles and tenant ids, both initialized empty.
        /// </summary>
        [JsonProperty("roleMapping")]
        public Dictionary<string, MappingResource> RoleMapping { get; set; } = new Dictionary<string, MappingResource>();

        [JsonProperty("tenantIds")]
        public List<string> TenantIds { get; set; } = new List<string>();

        /// <summary>
        /// Plain bools here read as false when their key is absent.
        /// </summary>
        [JsonProperty("useStarTenantIdMapping")]
        public bool UseStarTenantIdMapping { get; set; }

        [JsonProperty("customGroupId")]
        public string CustomGroupId { get; set; }

        [JsonProperty("roles")]
        public List<string> Roles { get; set; } = new List<string>();

        [JsonProperty("useTenantIdFromMetadata")]
        public bool UseTenantIdFromMetadata { get; set; }

        public override string LinkId
        {
            get { return Name; }
        }
    }

    public class MappingResource
    {
        [JsonProperty("roles")]
        public List<string> Roles { get; set; } = new List<string>();

        [JsonProperty("tenantIds")]
        public List<string> TenantIds { get; set; } = new List<string>();
    }
}
