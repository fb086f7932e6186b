using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// Represents parameters for updating a domain role.
    /// </summary>
    public class UpdateRoleParameters
    {
        /// <summary>
        /// The collection of scope mappings.
        /// </summary>
        [JsonProperty("scopeMap")]
        [Required]
        public IDictionary<string, IEnumerable<string>> ScopeMap { get; set; }

        /// <summary>
        /// A collection containing the domain roles from which to inherit scopes.
        /// </summary>
        [JsonProperty("scopeMapInheritance")]
        public IEnumerable<string> ScopeMapInheritance { get; set; }

        /// <summary>
        /// An optional category of the role.
        /// </summary>
        [JsonProperty("category")]
        public string Category { get; set; }
    }
}
