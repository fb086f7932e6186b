using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// The parameters to pass to the update connection command
    /// </summary>
    public class UpdateConnectionParameters
    {
        /// <summary>
        /// The name of the connection in the Auth0 database
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The options used to configure our provider 
        /// </summary>
        [JsonProperty("options")]
        public OAuthConnectionOptions Options { get; set; }

        /// <summary>
        /// The list of client ids for apps available to the connection
        /// </summary>
        [JsonProperty("enabled_clients")]
        public string[] EnabledClients { get; set; }

        /// <summary>
        /// Whether to show the connection as a button when used in domain
        /// buttons mode. Defaults to true.
        /// </summary>
        [JsonProperty("show_as_button")]
        public bool? ShowAsButton { get; set; }

        /// <summary>
        /// Whether this connection will be used to determine your login screen
        /// buttons or not.
        /// </summary>
        [JsonProperty("is_domain_connection")]
        public bool IsDomainConnection { get; set; }
    }
}
