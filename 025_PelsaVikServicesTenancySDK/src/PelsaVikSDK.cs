/*
 * Builds a client-credentials authenticator for the fixed tenant by first reading that tenant's
 * public info from a tenancy service and taking its Auth0Domain. The service is chosen either from
 * an environment through WellknownTenancyServiceUrl or from an explicit URL. The synchronous
 * methods block on the async ones from a thread-pool task. An optional HttpClientHandler is used
 * both for the tenant-info lookup and by the resulting authenticator.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Services.Tenancy.SDK
{
    /// <summary>
    /// Development and Production are aliases that share the values of Dev and Prod, so each pair
    /// maps to the same URL.
    /// </summary>
    public enum DeploymentEnvironment
    {
        Dev,
        Prod,
        Development = Dev,
        Production = Prod
    }

    public static class PelsaVik
    {
        /// <summary>
        /// Tenant whose public info is fetched to find the authentication domain.
        /// </summary>
        public const string TenantId = "pelsavik";

        public static IAuthenticator CreateAuthenticator(string clientId,
                            string clientSecret,
                            DeploymentEnvironment environment = DeploymentEnvironment.Prod,
                            System.Net.Http.HttpClientHandler innerHandler = null)
        {
            // StartNew on the default scheduler, followed by Unwrap and GetResult, blocks without
            // resuming on the caller's synchronization context and rethrows the original
            // exception.
            return Task.Factory.StartNew(
                s => CreateAuthenticatorAsync(clientId, clientSecret, environment, innerHandler),
                null,
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
        }

        public static IAuthenticator CreateAuthenticator(string clientId,
                            string clientSecret,
                            string tenancyServiceUrl,
                            System.Net.Http.HttpClientHandler innerHandler = null)
        {
            return Task.Factory.StartNew(
                s => CreateAuthenticatorAsync(clientId, clientSecret, tenancyServiceUrl, innerHandler), 
                null,
                CancellationToken.None, 
                TaskCreationOptions.None, 
                TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
        }

        public static async Task<IAuthenticator> CreateAuthenticatorAsync(
                            string clientId, 
                            string clientSecret,
                            DeploymentEnvironment environment = DeploymentEnvironment.Prod, 
                            System.Net.Http.HttpClientHandler innerHandler = null)
        {
            var tenantInfo = await GetPublicTenantInfoAsync(TenantId, environment, innerHandler);
            // The audience is a fixed string and only the domain comes from the fetched tenant
            // info, so the lookup must finish before the authenticator is built.
            return new ClientCredentialsAuthenticator(clientId, clientSecret, "https://platform-api.example/api/v1/", tenantInfo.Auth0Domain, innerHandler);
        }

        public static async Task<IAuthenticator> CreateAuthenticatorAsync(string clientId, 
                                string clientSecret, 
                                string tenancyServiceUrl,
                                System.Net.Http.HttpClientHandler innerHandler = null)
        {
            var tenantInfo = await GetPublicTenantInfoAsync(TenantId, tenancyServiceUrl, innerHandler);
            return new ClientCredentialsAuthenticator(clientId, clientSecret, "https://platform-api.example/api/v1/", tenantInfo.Auth0Domain, innerHandler);
        }

        static TenantInfoResource GetPublicTenantInfo(
                    string tenantId, 
                    DeploymentEnvironment environment = DeploymentEnvironment.Prod,
                    System.Net.Http.HttpClientHandler innerHandler = null)
        {
            return Task.Factory.StartNew(
                    s => GetPublicTenantInfoAsync(tenantId, environment, innerHandler), 
                    null,
                    CancellationToken.None, 
                    TaskCreationOptions.None, 
                    TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Takes the URL before the tenant id, the reverse of the order used by the async overload
        /// it calls.
        /// </summary>
        static TenantInfoResource GetPublicTenantInfo(
            string tenancyServiceUrl,
            string tenantId,
            System.Net.Http.HttpClientHandler innerHandler = null)
        {
            return Task.Factory.StartNew(
                    s => GetPublicTenantInfoAsync(tenantId, tenancyServiceUrl, innerHandler),
                    null,
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    TaskScheduler.Default).Unwrap().GetAwaiter().GetResult();
        }

        static Task<TenantInfoResource> GetPublicTenantInfoAsync(string tenantId,                
                DeploymentEnvironment environment = DeploymentEnvironment.Prod,
                System.Net.Http.HttpClientHandler innerHandler = null)
        {
            // An environment value outside the enum throws ArgumentOutOfRangeException from For
            // before any request is made.
            var tenancyServiceUrl = WellknownTenancyServiceUrl.For(environment);
            return GetPublicTenantInfoAsync(tenantId, tenancyServiceUrl, innerHandler);
        }


        static async Task<TenantInfoResource> GetPublicTenantInfoAsync(
                        string tenantId,
                        string tenancyServiceUrl,
                        System.Net.Http.HttpClientHandler innerHandler = null)
        {
            // A caller-supplied handler is reused, and it is passed to DecorateWith together with
            // a RetryHandler built from a new Config.
            var handler = innerHandler ?? new System.Net.Http.HttpClientHandler();
            handler.DecorateWith(new Common.SDK.RetryHandler(new Common.SDK.Config()));
            // The HttpClient disposes the handler only when this method created it, so a caller's
            // handler stays usable by the authenticator after this block.
            using (var client = new System.Net.Http.HttpClient(handler, innerHandler == null))
            {
                // The leading slash makes this path replace any path in the base URL, so a base
                // ending in /x/ still yields /api/v1/Tenants/{tenantId}/public; the outer await
                // reads the body as a tenant resource.
                return await (await client.GetAsync(new Uri(new Uri(tenancyServiceUrl), $"/api/v1/Tenants/{tenantId}/public"))).ReadContentAsync<Contracts.Resources.TenantInfoResource>();
            }
        }
    }
}
