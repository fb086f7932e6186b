/*
 * Holds a single-level map from string key to policy, unlike the nested ACL maps.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class EffectiveRoleAclResource
    {
        [JsonProperty("keyPolicies")]
        public IDictionary<string, KeyPolicy> KeyPolicies { get; set; }
    }
}
