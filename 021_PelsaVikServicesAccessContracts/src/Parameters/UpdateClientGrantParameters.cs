using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// Replaces the scope list of an existing grant.
    /// </summary>
    public class UpdateClientGrantParameters
    {
        /// <summary>
        /// List of scopes granted for this application
        /// </summary>
        [Required]
        [JsonProperty("scope")]
        public IEnumerable<string> Scope { get; set; }
    }
}
