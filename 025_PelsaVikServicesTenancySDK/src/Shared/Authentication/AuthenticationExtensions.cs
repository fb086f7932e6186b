/*
 * Extension methods set a tenancy service client to authenticate with a caller-supplied JWT or
 * anonymously, each by handing the client a new authenticator.
 */
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Tenancy.SDK.Authentication;


namespace PelsaVik.Services.Tenancy.SDK.Shared.Authentication
{
    public static class AuthenticationExtensions
    {
        public static void UseJWT(this TenancyServiceClient client, string jwt)
        { 
            // The token string is passed as given and is not parsed or validated here.
            client.UseAuthenticator(new JWTAuthenticator(jwt));
        }

        public static void UseAnonymous(this TenancyServiceClient client)
        {
            client.UseAuthenticator(new AnonymousAuthenticator());
        }
    }
}
