/*
 * Settings consumed by ArcFmServices. The authenticator, tenant provider and optional base handler
 * are fixed at construction, while the handler factories, retry count, retry delay and timeout can
 * be set afterwards.
 */
namespace PelsaVik.Services.Common.SDK
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;

    using PelsaVik.Services.Common.SDK.Authentication;
    using PelsaVik.Services.Common.Security;

    public class ArcFmServicesConfig
    {
        public ICollection<Func<DelegatingHandler>> PreDelegatingHandlerFactories { get; set; } = new List<Func<DelegatingHandler>>();
        public ICollection<Func<DelegatingHandler>> PostDelegatingHandlerFactories { get; set; } = new List<Func<DelegatingHandler>>();

        /// <summary>
        /// Both values are copied into the retry handler's Config when ArcFmServices builds its
        /// default pipeline. They have no effect when Handler is a custom handler that is not an
        /// HttpClientHandler.
        /// </summary>
        public int RequestRetryDelay { get; set; } = 500;
        public int MaxRetryCount { get; set; } = 3;

        /// <summary>
        /// Passes a null handler, so ArcFmServices creates its own HttpClientHandler.
        /// </summary>
        public ArcFmServicesConfig(IAuthenticator authenticator, ITenantInfoProvider tenantInfoProvider)
            : this(authenticator, tenantInfoProvider, null)
        {
        }

        public ArcFmServicesConfig(IAuthenticator authenticator, ITenantInfoProvider tenantInfoProvider, HttpMessageHandler handler)
        {
            this.Authenticator = authenticator;
            this.TenantInfoProvider = tenantInfoProvider;
            this.Handler = handler;
        }

        public ITenantInfoProvider TenantInfoProvider
        {
            get;
        }

        public IAuthenticator Authenticator
        {
            get;
        }

        public HttpMessageHandler Handler
        {
            get;
        }

        public TimeSpan? Timeout
        {
            get;
            set;
        }
    }
}
