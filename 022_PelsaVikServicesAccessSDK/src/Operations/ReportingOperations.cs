/*
 * Wraps the access service's reporting endpoints, which return paged monthly user summaries and
 * per-role user detail. Each report has two overloads. One takes plain arguments and copies them
 * into an options object through a configure delegate. The other builds the options together with
 * the shared client and gets the request URI from them. It then sends a GET through the client and
 * reads the body as a pageable collection.
 */
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common.ResourceObjects.DocumentDb;
using PelsaVik.Services.Common.SDK.Extensions;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace PelsaVik.Services.Access.SDK.Operations
{
    public class ReportingOperations
    {
        /// <summary>
        /// The same client is handed to ConfiguredBy and RequestUri, and it sends every request
        /// this class makes.
        /// </summary>
        private readonly AccessServicesClient _client;

        public ReportingOperations(AccessServicesClient client)
        {
            _client = client;
        }       

        /// <summary>
        /// GetUserMonthlySummary
        /// </summary>
        /// <param name="startDateTime">Start Date (required)</param>
        /// <param name="endDateTime">End Date</param>
        /// <param name="pageSize">Page Size</param>
        /// <param name="continuationToken">Continuation Token</param>
        /// <param name="tenantId">Tenant Id</param>
        public Task<PageableCollectionResponseResource<UserMonthlySummaryResource>> GetUserMonthlySummary(DateTimeOffset startDateTime, DateTimeOffset? endDateTime = null, int pageSize = 100, string continuationToken = null, string tenantId = null)
        {
            // Forwards to the delegate overload so both call styles share one request path. With
            // the defaults, a call that passes only startDateTime asks for 100 items, with no end
            // date, no continuation token and no tenant.
            return GetUserMonthlySummary(cfg => {
                cfg.StartDateTime = startDateTime;
                cfg.EndDateTime = endDateTime;
                cfg.PageSize = pageSize;
                cfg.ContinuationToken = continuationToken;
                cfg.TenantId = tenantId;
            });
        }

        public async Task<PageableCollectionResponseResource<UserMonthlySummaryResource>> GetUserMonthlySummary(Action<AccessPageOptions> configure)
        {
            var options = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy(configure, _client); 

            // The path string carries no query values. The start and end dates, page size,
            // continuation token and tenant are held only on options, and options is what
            // RequestUri is given along with the path.
            var requestUri = options.RequestUri(_client, $"api/v1/reporting/usermonthlysummary");

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            // The cancellation token passed to SendAsync is the one set on options.
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<PageableCollectionResponseResource<UserMonthlySummaryResource>>().ConfigureAwait(false);
        }

        /// <summary>
        /// GetUserMonthlyDetail
        /// </summary>
        /// <param name="startDateTime">Start Date (required)</param>
        /// <param name="endDateTime">End Date</param>
        /// <param name="pageSize">Page Size</param>
        /// <param name="continuationToken">Continuation Token</param>
        /// <param name="tenantId">Tenant Id</param>
        public Task<PageableCollectionResponseResource<UserResource>> GetUserMonthlyDetail(string role, DateTimeOffset startDateTime, DateTimeOffset? endDateTime = null, int pageSize = 100, string continuationToken = null, string tenantId = null)
        {
            return GetUserMonthlyDetail(cfg => {
                // Role is the one setting this report adds over the summary, which is why this
                // overload fills AccessPageRoleOptions rather than AccessPageOptions.
                cfg.Role = role;
                cfg.StartDateTime = startDateTime;
                cfg.EndDateTime = endDateTime;
                cfg.PageSize = pageSize;
                cfg.ContinuationToken = continuationToken;            
                cfg.TenantId = tenantId;
            });
        }

        public async Task<PageableCollectionResponseResource<UserResource>> GetUserMonthlyDetail(Action<AccessPageRoleOptions> configure)
        {
            var options = PelsaVik.Services.Common.SDK.RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, $"api/v1/reporting/usermonthlydetail");

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<PageableCollectionResponseResource<UserResource>>().ConfigureAwait(false);
        }
    }
}
