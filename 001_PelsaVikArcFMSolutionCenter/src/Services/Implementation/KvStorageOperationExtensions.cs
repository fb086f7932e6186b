/*
 * Adds an extension on ArcFmServices that looks up the tenant for a tenant id through the
 * configured tenant info provider. It then wraps that tenant, the services object and the optional
 * notification service in a new KvStorageOperations.
 */
using System.ComponentModel.Composition;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Services.Common.Security;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation
{
    public static class KvStorageOperationExtensions
    {
        public static KvStorageOperations KvStorageOperations(this ArcFmServices arcFm, string tenantId, INotificationService notificationService = null)
        {
            ITenantInfo tenant = arcFm.Config.TenantInfoProvider.GetTenantInfo(tenantId);

            // A new instance is built on every call; nothing is cached between calls.
            return new KvStorageOperations(arcFm, tenant, notificationService);
        }
    }
}
