/*
 * Adds an extension method so an AccessServicesClient authenticates by registering a
 * JWTAuthenticator built from the given token.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Services.Access.SDK.Authentication
{
    public static class JWTExtensions
    {
        public static void UseJWT(this AccessServicesClient client, string jwt)
        {
            client.UseAuthenticator(new JWTAuthenticator(jwt));
        }
    }
}
