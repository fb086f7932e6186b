/*
 * Gives a tenancy service client username-and-password authentication through one extension call.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Services.Tenancy.Authentication
{
    public static class Extensions
    {
        public static void UseUsernamePassword(this SDK.TenancyServiceClient client, string email, string password, string auth0ClientId, string auth0Domain)
        {
            // All four arguments go unchanged to the authenticator's constructor, and none is
            // checked here.
            client.UseAuthenticator(new UsernamePasswordAuthenticator(email, password, auth0ClientId, auth0Domain));
        }
    }
}
