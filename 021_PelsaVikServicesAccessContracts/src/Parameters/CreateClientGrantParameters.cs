/*
 * Request body granting a client scopes on an audience. All three members are Required, which
 * rejects null or blank strings but still accepts an empty Scope sequence.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateClientGrantParameters
    {
        [Required]
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [Required]
        [JsonProperty("audience")]
        public string Audience { get; set; }

        /// <summary>
        /// List of scopes granted for this application
        /// </summary>
        [Required]
        [JsonProperty("scope")]
        public IEnumerable<string> Scope { get; set; }
    }
}
