/*
 * Service client for the tenancy endpoints. Every constructor ends in one that hands its arguments
 * to ServiceClientBase and then creates Tenants with this client, so Tenants is set once and is
 * never null after construction.
 */
using System.Net.Http;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Tenancy.SDK.Operations;

namespace PelsaVik.Services.Tenancy.SDK
{
    public class TenancyServiceClient : ServiceClientBase
    {
        public const string ServiceName = "Tenancy";

        public TenantInfoOperations Tenants { get; }

        /// <summary>
        /// The cast selects the HttpClientHandler overload, which in turn casts to
        /// HttpMessageHandler to reach the constructor that calls the base.
        /// </summary>
        public TenancyServiceClient(Config config) : this((HttpClientHandler)null, config)
        {
        }

        public TenancyServiceClient(HttpClientHandler innerHandler, Config config) : this((HttpMessageHandler)innerHandler, config)
        {
        }

        public TenancyServiceClient(HttpMessageHandler handler, Config config) : base(handler, config)
        {
            Tenants = new TenantInfoOperations(this);
        }

        public TenancyServiceClient(ArcFmServices client, ServiceResource serviceResource, ITenantInfo tenantInfo) : base(client, serviceResource, tenantInfo)
        {
            Tenants = new TenantInfoOperations(this);
        }
    }
}
