using System;
using System.Collections.Concurrent;
using System.Threading;
using PelsaVik.Services.Common.Security;

namespace PelsaVik.Services.Tenancy.SDK
{
    /// <summary>
    /// Reads a tenant's public record from the tenancy service the first time it is asked for and
    /// keeps it for every later call; tenant ids match without regard to case. A null id means the
    /// tenant given to the constructor.
    /// </summary>
    public class CacheAsideTenantInfoProvider : ITenantInfoProvider
    {
        private readonly ConcurrentDictionary<string, ITenantInfo> _tenants = new ConcurrentDictionary<string, ITenantInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationToken _token;
        private readonly TenancyServiceClient _client;
        private readonly string _tenantId;

        public CacheAsideTenantInfoProvider(CancellationToken token, TenancyServiceClient client, string tenantId)
        {
            _token = token;
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _tenantId = tenantId;
        }

        public ITenantInfo GetTenantInfo(string tenantId)
        {
            return _tenants.GetOrAdd(tenantId ?? _tenantId, id =>
                _client.Tenants.GetPublicAsync(id, options => options.CancellationToken = _token).GetAwaiter().GetResult());
        }
    }
}
