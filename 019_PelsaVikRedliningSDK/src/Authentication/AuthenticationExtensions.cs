/*
 * Adds extension methods that set how a RedliningServiceClient authenticates, by wrapping the
 * given credentials in a common SDK authenticator and handing it to UseAuthenticator.
 */
namespace PelsaVik.Redlining.SDK.Authentication
{
    public static class AuthenticationExtensions
    {
        public static void UseJWT(this RedliningServiceClient client, string jwt)
        {
            client.UseAuthenticator(new PelsaVik.Services.Common.SDK.Authentication.JWTAuthenticator(jwt));
        }

        /// <summary>
        /// All four strings pass through unchecked to ClientCredentialsAuthenticator, so empty or
        /// null values are only caught there, if at all.
        /// </summary>
        public static void UseClientCredentials(this RedliningServiceClient client, string clientId, string clientSecret, string audience, string auth0Domain)
        {
            client.UseAuthenticator(new PelsaVik.Services.Common.SDK.Authentication.ClientCredentialsAuthenticator(clientId, clientSecret, audience, auth0Domain));
        }
    }
}
