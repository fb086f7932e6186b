/*
 * Adds a RedliningServiceClient extension that sets up email and password sign-in by passing these
 * credentials, with an Auth0 client id and domain, to UsernamePasswordAuthenticator.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Redlining.SDK.Authentication
{
    public static class Extensions
    {
        public static void UseUsernamePassword(this RedliningServiceClient client, string email, string password, string auth0ClientId, string auth0Domain)
        {
            client.UseAuthenticator(new UsernamePasswordAuthenticator(email, password, auth0ClientId, auth0Domain));
        }
    }
}
