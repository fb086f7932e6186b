/*
 * Pairs a role name with its key policies, a map keyed by string to further string-keyed policy
 * maps.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class RoleAclResource
    {
        [JsonProperty("roleName")]
        public string RoleName { get; set; }

        [JsonProperty("keyPolicies")]
        public IDictionary<string, IDictionary<string, KeyPolicy>> KeyPolicies { get; set; }
    }
}
