/*
 * Supplies the client-credentials form that TokenAuthenticator posts to the token endpoint; the
 * base class does the sending and the caching.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace PelsaVik.Services.Common.SDK.Authentication
{
    /// <summary>
    /// Signs in as a client with its id and secret (client_credentials grant) for one audience.
    /// </summary>
    public class ClientCredentialsAuthenticator : TokenAuthenticator
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _audience;

        /// <summary>
        /// auth0Domain is the base address that the token endpoint is resolved against; a given
        /// handler carries the token requests.
        /// </summary>
        public ClientCredentialsAuthenticator(string clientId, string clientSecret, string audience, string auth0Domain, HttpMessageHandler handler = null)
            : base(auth0Domain, handler)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _audience = audience;
        }

        /// <summary>
        /// The base class calls this each time it needs a new token, which happens when it holds
        /// none or the last one has expired.
        /// </summary>
        protected override IDictionary<string, string> TokenRequest() => new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = _clientId,
            ["client_secret"] = _clientSecret,
            ["audience"] = _audience
        };
    }
}
