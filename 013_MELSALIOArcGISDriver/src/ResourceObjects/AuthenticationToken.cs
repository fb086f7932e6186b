namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System;
    using Converters;
    using Newtonsoft.Json;

    /// <summary>
    /// DateTimeOffset values compare by instant, so Expires can be checked against
    /// DateTimeOffset.UtcNow whatever offset it carries. Ssl reads as false when absent.
    /// </summary>
    public class AuthenticationToken
    {
        /// <summary>
        ///     The secure token you request from the server.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        ///     The time of the token's expiration in millisecond from the start of the Unix epoch.
        /// </summary>
        [JsonProperty("expires")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset Expires { get; set; }

        /// <summary>
        ///     Indicates whether the returned token is an SSL token.
        /// </summary>
        [JsonProperty("ssl")]
        public bool Ssl { get; set; }
    }
}
