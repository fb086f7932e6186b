/*
 * Adds an extension method so an AccessServicesClient authenticates through a
 * UsernamePasswordAuthenticator built from an email, a password, an Auth0 client id and an Auth0
 * domain.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Services.Access.Authentication
{
    public static class Extensions
    {
        public static void UseUsernamePassword(this SDK.AccessServicesClient client, string email, string password,
            string auth0ClientId, string auth0Domain)
        {
            client.UseAuthenticator(new UsernamePasswordAuthenticator(email, password, auth0ClientId, auth0Domain));
        }
    }
}
