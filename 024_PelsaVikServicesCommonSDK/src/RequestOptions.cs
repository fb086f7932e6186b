/*
 * Base for request options. It writes tenantId into the query parameters only when it is
 * non-empty, and creates option objects whose tenant is taken from the client.
 */
namespace PelsaVik.Services.Common.SDK
{
    using System;
    using System.Collections.Specialized;

    using PelsaVik.Services.Common.SDK.Extensions;
    using PelsaVik.Services.Common.Security;

    public abstract class RequestOptions : RequestOptionsBase
    {
        public string TenantId{get;set;}
        protected override void AssignQueryParameters(NameValueCollection parameters)
        {
            parameters.SetIfNotNullOrEmpty("tenantId", this.TenantId);
        }

        /// <summary>
        /// The caller's configure action runs first, then the client's tenant overrides any
        /// TenantId it set. With a null client or null tenant info, the configured value stays.
        /// </summary>
        public static T ConfiguredBy<T>(Action<T> configure, ServiceClientBase client)
            where T : RequestOptions, new()
        {
            var options = new T();

            if (configure != null)
            {
                configure(options);
            }

            options.ImposeTenantId(client?.TenantInfo);

            return options;
        }

        public void ImposeTenantId(ITenantInfo tenantInfo)
        {
            if (tenantInfo != null)
            {
                this.TenantId = tenantInfo.TenantId;
            }
        }
    }
}
