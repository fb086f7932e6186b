using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// Parameters used to create a connection, update a connection or create a connection test client.
    /// <remarks>OAuth</remarks>
    /// </summary>
    public class CreateConnectionParameters
    {
        /// <summary>
        /// Connection name.
        /// </summary>
        [RegularExpression("[a-zA-Z0-9](-[a-zA-Z0-9]|[a-zA-Z0-9])*$")]
        [MaxLength(128)]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Connection display name.
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Object that contain custom scripts and options.
        /// </summary>
        [JsonProperty("options")]
        public OAuthConnectionOptions Options { get; set; }

        /// <summary>
        /// A list of clients that will participate in the handshake flow, only for Enterprise Connections.
        /// </summary>
        [JsonProperty("enabled_clients")]
        public string[] EnabledClients { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset differs from sending false.
        /// </summary>
        [JsonProperty("show_as_button")]
        public bool? ShowAsButton { get; set; }

        /// <summary>
        /// Always written, so an unset value sends false.
        /// </summary>
        [JsonProperty("is_domain_connection")]
        public bool IsDomainConnection { get; set; }
    }
}
