/*
 * Response shape for a role, mirroring the create request's members and JSON names; the debugger
 * shows the role name.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class RoleResource : HypermediaResource
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("scopeMap")]
        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>> ScopeMap { get; set; }

        [JsonProperty("scopeMapInheritance")]
        public System.Collections.Generic.IEnumerable<string> ScopeMapInheritance { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>
        /// This type has no id member, so the name doubles as the hypermedia link id.
        /// </summary>
        public override string LinkId => Name;
    }
}
