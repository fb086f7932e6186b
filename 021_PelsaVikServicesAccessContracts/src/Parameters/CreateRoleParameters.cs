/*
 * Request body for creating a role, whose ScopeMap pairs each key with a sequence of scope
 * strings. Validation rejects a blank Name or a null ScopeMap, yet an empty map passes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateRoleParameters
    {
        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }

        [Required]
        [JsonProperty("scopeMap")]
        public IDictionary<string, IEnumerable<string>> ScopeMap { get; set; }

        [JsonProperty("scopeMapInheritance")]
        public IEnumerable<string> ScopeMapInheritance { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }
    }
}
