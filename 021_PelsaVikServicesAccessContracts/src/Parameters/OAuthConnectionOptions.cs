using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// Object that contain custom scripts and options.
    /// </summary>
    public class OAuthConnectionOptions
    {
        /// <summary>
        /// Object that contain JavaScript scripts.
        /// </summary>
        [JsonProperty("scripts")]
        public Scripts Scripts { get; set; }

        /// <summary>
        /// Token URL.
        /// </summary>
        [JsonProperty("tokenURL")]
        public string TokenURL { get; set; }

        /// <summary>
        /// Client id.
        /// </summary>
        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        /// <summary>
        /// Client secret.
        /// </summary>
        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Authorization URL.
        /// </summary>
        [JsonProperty("authorizationURL")]
        public string AuthorizationURL { get; set; }

        /// <summary>
        /// Custom headers.
        /// </summary>
        [JsonProperty("customHeaders")]
        public Dictionary<string, object> CustomHeaders { get; set; }
    }

    /// <summary>
    /// Scripts run for the connection, keyed by their role.
    /// </summary>
    public class Scripts
    {
        [JsonProperty("fetchUserProfile")]
        public string FetchUserProfile { get; set; }
    }
}
