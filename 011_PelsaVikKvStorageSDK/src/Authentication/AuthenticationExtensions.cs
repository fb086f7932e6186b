/*
 * Adds two extension methods to KvStorageClient that each build an authenticator from the given
 * credentials and pass it to the client's UseAuthenticator.
 */
using System;
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.KvStorage.SDK.Authentication
{
    /// <summary>
    /// Authentication extension methods for the storage client
    /// </summary>
    public static class AuthenticationExtensions
    {
        [Obsolete("UserAuthenticator is the preferred method, Using this you will have to handle tokens expiring.")]
        public static void UseJWT(this KvStorageClient client, string jwt)
        {
            // Wraps a fixed token; as the Obsolete message says, the caller must handle its
            // expiry.
            client.UseAuthenticator(new JWTAuthenticator(jwt));
        }

        [Obsolete("Use UseClientCredentials on ServiceClientBase")]
        public static void UseClientCredentials(
            this KvStorageClient client,
            string clientId,
            string clientSecret,
            string audience,
            string auth0Domain)
        {
            client.UseAuthenticator(new ClientCredentialsAuthenticator(clientId, clientSecret, audience, auth0Domain));
        }
    }
}
