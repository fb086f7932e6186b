/*
 * Pairs a role name with a count. UserMonthlySummaryResource holds an array of these, and the
 * debugger shows the role.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    [System.Diagnostics.DebuggerDisplay("{Role}")]
    public class RoleCount
    {
        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }
    }
}
