/*
 * Two obsolete extension methods set up authentication on an AccessServicesClient. Each one wraps
 * its arguments in a new authenticator object and passes that object straight to the client's
 * UseAuthenticator, with no checks of its own.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Services.Access.SDK.Authentication
{
    public static class Extensions
    {
        [System.Obsolete("Use  UseClientCredentials on ServiceClientBase")]
        public static void UseClientCredentials(this AccessServicesClient client, string clientId, string clientSecret, string audience, string auth0Domain)
        {
            // The four strings are passed on unvalidated, in the order clientId, clientSecret,
            // audience and domain.
            client.UseAuthenticator(new ClientCredentialsAuthenticator(clientId, clientSecret, audience, auth0Domain));
        }

        /// <summary>
        /// UserAuthenticator is the preferred method, Using this you will have to handle tokens expiring.
        /// </summary>
        [System.Obsolete("UserAuthenticator is the preferred method, Using this you will have to handle tokens expiring.")]
        public static void UseJWT(this AccessServicesClient client, string jwt)
        {
            // The token string is wrapped as given, and nothing here refreshes it.
            client.UseAuthenticator(new JWTAuthenticator(jwt));
        }
    }

}
