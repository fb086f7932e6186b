/*
 * Gives TenantInfoOperations blocking counterparts of its async calls. Each one starts the async
 * overload on the default thread-pool scheduler, unwraps the nested task and blocks on the result,
 * so the async work does not resume on the calling thread's synchronization context. None of them
 * pass a configure callback, so these calls run with default options and cannot be given a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Tenancy.Contracts.Parameters;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Services.Tenancy.SDK.Operations
{
    public static class TenantInfoOperationsExtensions
    {
        public static CollectionResponseResource<TenantInfoResource> GetAll(
            this TenantInfoOperations operations)
        {
            // The operations object is passed as StartNew state and cast back. Unwrap turns the
            // Task of Task into a single task, and GetAwaiter().GetResult() rethrows the original
            // exception rather than an AggregateException.
            return Task.Factory
                .StartNew(s => ((TenantInfoOperations)s).GetAllAsync(), operations, CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler.Default)
                .Unwrap().GetAwaiter().GetResult();
        }

        public static TenantInfoResource Get(
            this TenantInfoOperations operations,
            string tenantId)
        {
            return Task.Factory
                .StartNew(s => ((TenantInfoOperations)s).GetAsync(tenantId), operations, CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler.Default)
                .Unwrap().GetAwaiter().GetResult();
        }

        public static TenantInfoResource GetPublic(
            this TenantInfoOperations operations,
            string tenantId)
        {
            return Task.Factory
                .StartNew(s => ((TenantInfoOperations)s).GetPublicAsync(tenantId), operations, CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler.Default)
                .Unwrap().GetAwaiter().GetResult();
        }

        public static TenantInfoResource Create(
            this TenantInfoOperations operations,
            CreateTenantInfoParameters @params)
        {
            return Task.Factory
                .StartNew(s => ((TenantInfoOperations)s).CreateAsync(@params), operations, CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler.Default)
                .Unwrap().GetAwaiter().GetResult();
        }

        public static TenantInfoResource Update(
            this TenantInfoOperations operations,
            TenantInfoResource tenantInfo,
            UpdateTenantInfoParameters @params)
        {
            // tenantInfo must carry an update link, or the ArgumentException from UpdateAsync
            // surfaces here.
            return Task.Factory
                .StartNew(s => ((TenantInfoOperations)s).UpdateAsync(tenantInfo, @params), operations,
                    CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler.Default)
                .Unwrap().GetAwaiter().GetResult();
        }

        public static bool Delete(
            this TenantInfoOperations operations,
            TenantInfoResource tenantInfo)
        {
            // Returns true on success or 404 and throws otherwise, as DeleteAsync does; the None
            // token affects only task scheduling, not the HTTP call.
            return Task.Factory
                .StartNew(s => ((TenantInfoOperations)s).DeleteAsync(tenantInfo), operations, CancellationToken.None,
                    TaskCreationOptions.None, TaskScheduler.Default)
                .Unwrap().GetAwaiter().GetResult();
        }
    }
}
