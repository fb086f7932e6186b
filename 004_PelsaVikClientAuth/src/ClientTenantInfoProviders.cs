using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Akavache;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;

namespace PelsaVik.Client.Auth
{
    /// <summary>
    /// Tenant lookups for a client signed in to the tenancy service at the given address, else the
    /// well-known one of its environment.
    /// Each list read from the service is kept in the user-account blob cache under the provider's
    /// cache name, and that copy is returned when the service cannot be reached. Single tenants come
    /// from the last list, else from the service, and are then remembered.
    /// </summary>
    public abstract class ClientTenantInfoProviderBase : ITenantInfoProvider, IInternalTenantListProvider
    {
        private readonly string _cacheName;
        private readonly ConcurrentDictionary<string, TenantInfoResource> _tenants = new ConcurrentDictionary<string, TenantInfoResource>(StringComparer.OrdinalIgnoreCase);

        protected ClientTenantInfoProviderBase(string cacheName, DeploymentEnvironment environment, HttpClientHandler handler, string tenancyServiceUrl)
        {
            _cacheName = cacheName;
            Client = new TenancyServiceClient(handler, new Config { BaseUrl = tenancyServiceUrl ?? WellknownTenancyServiceUrl.For(environment) });
        }

        protected TenancyServiceClient Client { get; }

        protected abstract Task<IEnumerable<TenantInfoResource>> FetchTenantsAsync();

        protected abstract Task<TenantInfoResource> FetchTenantAsync(string tenantId);

        public ITenantInfo GetTenantInfo(string tenantId)
        {
            return _tenants.GetOrAdd(tenantId, id => Run(() => FetchTenantAsync(id)));
        }

        public IEnumerable<TenantInfoResource> ListTenantResources()
        {
            var tenants = Run(ListAsync);
            foreach (var tenant in tenants)
            {
                _tenants[tenant.TenantId] = tenant;
            }
            return tenants;
        }

        private async Task<List<TenantInfoResource>> ListAsync()
        {
            try
            {
                var tenants = (await FetchTenantsAsync().ConfigureAwait(false)).ToList();
                await BlobCache.UserAccount.InsertObject(_cacheName, tenants);
                return tenants;
            }
            catch (Exception e)
            {
                try
                {
                    return await BlobCache.UserAccount.GetObject<List<TenantInfoResource>>(_cacheName);
                }
                catch (KeyNotFoundException)
                {
                    ExceptionDispatchInfo.Capture(e).Throw();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the call on the default scheduler and waits, so a caller's UI context cannot deadlock it.
        /// </summary>
        private static T Run<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// For a user of the operating tenant: every tenant, read with the user's own sign-in.
    /// </summary>
    public class ClientMultiTenantTenantInfoProvider : ClientTenantInfoProviderBase
    {
        public const string CacheName = nameof(ClientMultiTenantTenantInfoProvider);

        public ClientMultiTenantTenantInfoProvider(DeploymentEnvironment environment, IAuthenticator authenticator, HttpClientHandler handler, string tenancyServiceUrl = null)
            : base(CacheName, environment, handler, tenancyServiceUrl)
        {
            Client.UseAuthenticator(authenticator);
        }

        protected override async Task<IEnumerable<TenantInfoResource>> FetchTenantsAsync()
        {
            return (await Client.Tenants.GetAllAsync().ConfigureAwait(false)).Values;
        }

        protected override Task<TenantInfoResource> FetchTenantAsync(string tenantId)
        {
            return Client.Tenants.GetAsync(tenantId);
        }
    }

    /// <summary>
    /// For a user of other tenants: the public records of the tenants the user belongs to.
    /// </summary>
    public class ClientManyTenantTenantInfoProvider : ClientTenantInfoProviderBase
    {
        public const string CacheName = nameof(ClientManyTenantTenantInfoProvider);
        private readonly IReadOnlyCollection<string> _tenantIds;

        public ClientManyTenantTenantInfoProvider(DeploymentEnvironment environment, IEnumerable<string> tenantIds, HttpClientHandler handler, string tenancyServiceUrl = null)
            : base(CacheName, environment, handler, tenancyServiceUrl)
        {
            _tenantIds = tenantIds.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            Client.UseAnonymous();
        }

        protected override async Task<IEnumerable<TenantInfoResource>> FetchTenantsAsync()
        {
            return await Task.WhenAll(_tenantIds.Select(FetchTenantAsync)).ConfigureAwait(false);
        }

        protected override Task<TenantInfoResource> FetchTenantAsync(string tenantId)
        {
            return Client.Tenants.GetPublicAsync(tenantId);
        }
    }
}
