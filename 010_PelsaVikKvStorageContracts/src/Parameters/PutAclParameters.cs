/*
 * Request body holding key policies as a two-level string-keyed map, the same shape
 * RoleAclResource uses.
 */
namespace PelsaVik.KvStorage.Contracts.Parameters
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using PelsaVik.KvStorage.Contracts.Resources;

    public class PutAclParameters
    {
        [JsonProperty("keyPolicies")]
        public IDictionary<string, IDictionary<string, KeyPolicy>> KeyPolicies { get; set; }
    }
}
