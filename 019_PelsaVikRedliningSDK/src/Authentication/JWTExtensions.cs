/*
 * Adds a RedliningServiceClient extension that authenticates with a JWT string the caller already
 * holds.
 */
using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Redlining.SDK.Authentication
{
    public static class JWTExtensions
    {
        public static void UseJWT(this RedliningServiceClient client, string jwt)
        {
            client.UseAuthenticator(new JWTAuthenticator(jwt));
        }
    }
}
