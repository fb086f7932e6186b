using PelsaVik.Services.Access.Contracts.Resources;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// The parameters to pass to UpdateGroupMappingCommand
    /// </summary>
    public class UpdateGroupMappingParameters
    {
        /// <summary>
        /// The dictionary keys are idp group ids sent from upstream idp and value is domain role mapping
        /// </summary>
        [JsonProperty("roleMapping")]
        public Dictionary<string, MappingResource> RoleMapping { get; set; } =
            new Dictionary<string, MappingResource>();

        /// <summary>
        /// The domain tenants available in metadata hook to influence tenantId group mapping for
        /// multitenant application
        /// </summary>
        [JsonProperty("tenantIds")]
        public List<string> TenantIds { get; set; } = new List<string>();

        /// <summary>
        /// Start group mapping using tenant name sent from upstream idp instead of GDID group id
        /// </summary>
        [JsonProperty("useStarTenantIdMapping")]
        public bool UseStarTenantIdMapping { get; set; }

        /// <summary>
        /// the customized group id defined in domain for corresponding customized role mappings
        /// </summary>
        [JsonProperty("customGroupId")]
        public string CustomGroupId { get; set; }

        /// <summary>
        /// The roles in metadata hook to influence role mapping based on different metadata
        /// </summary>
        [JsonProperty("roles")]
        public List<string> Roles { get; set; } = new List<string>();

        /// <summary>
        /// Start group mapping using tenant names from hook instead of the application metadata
        /// set by linked account command property, the difference happens when the first login user
        /// is not mapped as tenant for the destination application tenant
        /// </summary>
        [JsonProperty("useTenantIdFromMetadata")]
        public bool UseTenantIdFromMetadata { get; set; }
    }
}
