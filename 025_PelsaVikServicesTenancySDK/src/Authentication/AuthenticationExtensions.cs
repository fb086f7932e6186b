/*
 * Extension methods that install an authenticator on a tenancy client through UseAuthenticator.
 * Only the anonymous one can be called, because an Obsolete attribute with error set to true makes
 * any call to the JWT or client-credentials helpers fail at compile time.
 */
using System;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.SDK;

namespace PelsaVik.Services.Tenancy.SDK.Authentication
{
    public static class AuthenticationExtensions
    {
        [Obsolete("UserAuthenticator is the preferred method, Using this you will have to handle tokens expiring.", true)]
        public static void UseJWT(this TenancyServiceClient client, string jwt)
        {
            client.UseAuthenticator(new Common.SDK.Authentication.JWTAuthenticator(jwt));
        }

        /// <summary>
        /// Builds a fresh AnonymousAuthenticator on each call.
        /// </summary>
        public static void UseAnonymous(this TenancyServiceClient client)
        {
            client.UseAuthenticator(new AnonymousAuthenticator());
        }

        [Obsolete("Use UseClientCredentials on ServiceClientBase ", true)]
        public static void UseClientCredentials(this TenancyServiceClient client, string clientId, string clientSecret, string audience, string auth0Domain)
        {
            client.UseAuthenticator(new Common.SDK.Authentication.ClientCredentialsAuthenticator(clientId, clientSecret, audience, auth0Domain));
        }
    }
}
