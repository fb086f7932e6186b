/*
 * Request body for creating a group mapping. Its collections start out empty, so an unset mapping
 * serializes as {} and [] rather than null.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateGroupMappingParameters
    {
        /// <summary>
        /// RegularExpressionAttribute requires the whole string to match, so the name must be
        /// letters and digits with single hyphens between them. For example, ops-team1 passes,
        /// while -ops and ops--team fail. This attribute does not check an empty or null name.
        /// </summary>
        [MaxLength(50)]
        [RegularExpression(@"[a-zA-Z0-9](-[a-zA-Z0-9]|[a-zA-Z0-9])*$", MatchTimeoutInMilliseconds = 1000)]
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("roleMapping")]
        public Dictionary<string, MappingResource> RoleMapping { get; set; } = new Dictionary<string, MappingResource>();

        [JsonProperty("tenantIds")]
        public List<string> TenantIds { get; set; } = new List<string>();

        [JsonProperty("useStarTenantIdMapping")]
        public bool UseStarTenantIdMapping { get; set; }

        [JsonProperty("customGroupId")]
        public string CustomGroupId { get; set; }

        [JsonProperty("roles")]
        public List<string> Roles { get; set; } = new List<string>();

        [JsonProperty("useTenantIdFromMetadata")]
        public bool UseTenantIdFromMetadata { get; set; }
    }
}
