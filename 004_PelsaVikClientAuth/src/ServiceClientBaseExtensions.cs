/*
 * Lets a service client attach bearer authentication in one call by wrapping the user info
 * provider and target service in a UserAuthenticator and passing it to UseAuthenticator.
 */
using System.Net.Http;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Client.Auth
{
    public static class ServiceClientBaseExtensions
    {
        public static void UseUserAuthenticator(this ServiceClientBase client,
            IUserInfoProvider userInfoProvider, ServiceResource service)
        {
            client.UseAuthenticator(new UserAuthenticator(userInfoProvider, service));
        }
    }
}
