using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations
{
    /// <summary>
    /// Provides a set of methods for interacting with user resources
    /// </summary>
    public class UserOperations
    {
        private readonly AccessServicesClient _client;
        private const string Api = "api/v1/users";

        /// <summary>
        /// Constructor for the <see cref="UserOperations" /> class
        /// </summary>
        /// <param name="client">An instance of a <see cref="AccessServicesClient" /></param>
        public UserOperations(AccessServicesClient client) => _client = client;

        /// <summary>
        /// Gets all users that have been created via <see cref="Contracts.Parameters.CreateUserParameters.ApiKey" />
        /// </summary>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public Task<CollectionResponseResource<UserResource>> GetAllApiKeyUsersAsync(string tenantId = null) =>
                    QueryAsync(cfg =>
                    {
                        cfg.TenantId = tenantId;
                    });

        /// <summary>
        /// Gets all users that have been created via <see cref="Contracts.Parameters.CreateUserParameters.ApiKey" />
        /// </summary>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public Task<CollectionResponseResource<UserResource>> GetAllApiKeyUsersAsync() => QueryAsync((Action<AccessUserQueryOptions>)null);

        /// <summary>
        /// Gets all users of a specific connection type
        /// </summary>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public Task<CollectionResponseResource<UserResource>> GetAllByConnectionAsync(string connection, string tenantId = null) =>
                    QueryAsync(cfg =>
                    {
                        cfg.Connection = connection;
                        cfg.TenantId = tenantId;
                    });

        /// <summary>
        /// Gets all users of a specific connection type
        /// </summary>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public Task<CollectionResponseResource<UserResource>> GetAllByConnectionAsync(string connection) =>
                    QueryAsync(cfg => { cfg.Connection = connection; });

        /// <summary>
        /// Gets a list of users via the provided query
        /// </summary>
        /// <param name="query">The query to execute when requesting users</param>
        /// <param name="tenantId">The unique identifier for the tenant (when multi-tenant permissions are configured)</param>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public Task<CollectionResponseResource<UserResource>> QueryAsync(string query, string tenantId = null) =>
                    QueryAsync(cfg =>
                    {
                        cfg.TenantId = tenantId;
                        cfg.Query = query;
                    });

        /// <summary>
        /// Gets a list of users via the provided query
        /// </summary>
        /// <param name="query">The query to execute when requesting users</param>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public Task<CollectionResponseResource<UserResource>> QueryAsync(string query) => QueryAsync(cfg => { cfg.Query = query; });

        /// <summary>
        /// Gets a list of users via the provided query
        /// </summary>
        /// <param name="configure">the configuration options to apply to the request</param>
        /// <returns><see cref="CollectionResponseResource{UserResource}" /></returns>
        public async Task<CollectionResponseResource<UserResource>> QueryAsync(Action<AccessUserQueryOptions> configure)
        {
            AccessUserQueryOptions options = RequestOptions.ConfiguredBy(configure, _client);

            Uri requestUri = options.RequestUri(_client, Api);

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = requestUri
            };

            PageableUserCollectionResponse response = await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<PageableUserCollectionResponse>()
                .ConfigureAwait(false);

            // The first page is fetched here and the remaining pages in parallel; the original
            // configure is passed on so every page uses the same filters.
            IEnumerable<UserResource> userResources = await PageOverResults(response, configure)
                .ConfigureAwait(false);

            // The result has no paging metadata, because all pages have already been merged into
            // Values.
            return new CollectionResponseResource<UserResource> { Values = userResources };
        }

        /// <summary>
        /// Gets a user by their user id
        /// </summary>
        /// <param name="userId">The id of the user to get</param>
        /// <param name="tenantId">The unique identifier for the tenant (when multi-tenant permissions are configured)</param>
        /// <returns><see cref="UserResource" /></returns>
        public Task<UserResource> GetAsync(string userId, string tenantId = null) =>
                    GetAsync(cfg =>
                    {
                        cfg.TenantId = tenantId;
                        cfg.UserId = userId;
                    });

        /// <summary>
        /// Gets a user by their user id
        /// </summary>
        /// <param name="userId">The id of the user to get</param>
        /// <returns><see cref="UserResource" /></returns>
        public Task<UserResource> GetAsync(string userId) => GetAsync(cfg => { cfg.UserId = userId; });

        /// <summary>
        /// Gets a user by their user id
        /// </summary>
        /// <param name="configure">The configuration options to apply to the request</param>
        /// <returns><see cref="UserResource" /></returns>
        public async Task<UserResource> GetAsync(Action<AccessUserOptions> configure)
        {
            AccessUserOptions options = RequestOptions.ConfiguredBy(configure, _client);

            // The user id is not part of the path, so AccessUserOptions is expected to add it when
            // building the URI.
            Uri requestUri = options.RequestUri(_client, Api);

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = requestUri
            };

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<UserResource>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a list of users via their ids
        /// </summary>
        /// <param name="userIds">The ids of the users to get</param>
        /// <param name="tenantId">The unique identifier for the tenant (when multi-tenant permissions are configured)</param>
        /// <returns><see cref="IEnumerable{UserResource}" /></returns>
        public Task<IEnumerable<UserResource>> GetAsync(IEnumerable<string> userIds, string tenantId = null) =>
                    GetAsync(userIds, cfg => { cfg.TenantId = tenantId; });

        /// <summary>
        /// Gets a list of users via their ids
        /// </summary>
        /// <param name="userIds">The ids of the users to get</param>
        /// <returns><see cref="IEnumerable{UserResource}" /></returns>
        public Task<IEnumerable<UserResource>> GetAsync(IEnumerable<string> userIds) => GetAsync(userIds, (Action<AccessOptions>)null);

        /// <summary>
        /// Gets a list of users via their user ids
        /// </summary>
        /// <param name="userIds">The provided <see cref="IEnumerable{String}" /></param>
        /// <param name="configure">The configuration options to apply to the request</param>
        /// <returns><see cref="IEnumerable{UserResource}" /></returns>
        public async Task<IEnumerable<UserResource>> GetAsync(IEnumerable<string> userIds, Action<AccessOptions> configure)
        {
            AccessOptions options = RequestOptions.ConfiguredBy(configure, _client);

            // Duplicates are not removed, so a repeated id is sent again in the query.
            string[] uniqueUsers = userIds.ToArray();

            // Each batch query is kept below 500 characters; ids are joined as "user_id:a or
            // user_id:b".
            const int maximumQueryLength = 500;
            const string delimiter = " or user_id:";

            List<UserResource> uniqueUserResources = new List<UserResource>();

            int nextIndex = 0;
            while (nextIndex < uniqueUsers.Length)
            {
                string query = "";

                while (query.Length < maximumQueryLength && nextIndex < uniqueUsers.Length)
                {
                    string userId = uniqueUsers[nextIndex];

                    // The check adds only the id's length, not the 12-character delimiter, so a
                    // finished query can reach about 510 characters. The first id always goes in,
                    // so an id too long to share a batch is queried alone.
                    if (query.Length > 0 && query.Length + userId.Length >= maximumQueryLength) break;

                    query = (query.Length == 0 ? "user_id:" : query + delimiter) + uniqueUsers[nextIndex];
                    nextIndex++;
                }

                // Batches are sent one after another, but each batch query may itself page in
                // parallel.
                CollectionResponseResource<UserResource> collectionResponse = await QueryAsync(cfg =>
                    {
                        cfg.Query = query;
                        // The caller's tenant and cancellation token are copied into each batch,
                        // because QueryAsync builds its own options.
                        cfg.TenantId = options.TenantId;
                        cfg.CancellationToken = options.CancellationToken;
                    })
                    .ConfigureAwait(false);

                // An empty userIds list skips the loop and returns an empty list without sending
                // any request.
                uniqueUserResources.AddRange(collectionResponse.Values);
            }

            return uniqueUserResources;
        }

        /// <summary>
        /// Creates a new user
        /// </summary>
        /// <param name="createParams">The parameters to use</param>
        /// <param name="tenantId">The unique identifier for the tenant (when multi-tenant permissions are configured)</param>
        /// <returns><see cref="UserResource" /></returns>
        public Task<UserResource> CreateAsync(CreateUserParameters createParams, string tenantId = null) =>
                    CreateAsync(createParams, cfg =>
                    {
                        cfg.TenantId = tenantId;
                        // This return is redundant; the lambda only sets the tenant.
                        return;
                    });

        /// <summary>
        /// Creates a new user
        /// </summary>
        /// <param name="createParams">The parameters to use</param>
        /// <returns><see cref="UserResource" /></returns>
        public Task<UserResource> CreateAsync(CreateUserParameters createParams) => CreateAsync(createParams, (Action<AccessOptions>)null);

        /// <summary>
        /// Creates a new user
        /// </summary>
        /// <param name="createParams">The pareameters to use</param>
        /// <param name="configure">The configuration options to apply to the request</param>
        /// <returns><see cref="UserResource" /></returns>
        public async Task<UserResource> CreateAsync(CreateUserParameters createParams, Action<AccessOptions> configure)
        {
            AccessOptions options = RequestOptions.ConfiguredBy(configure, _client);

            Uri requestUri = options.RequestUri(_client, Api);

            string content = JsonConvert.SerializeObject(createParams);

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = requestUri,
                Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json")
            };

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<UserResource>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Updates an existing user
        /// </summary>
        /// <param name="user">The user to update</param>
        /// <param name="updateParams">The parameters to use in the update operation</param>
        /// <param name="tenantId">The unique identifier for the tenant</param>
        /// <returns><see cref="UserResource" /></returns>
        [Obsolete("TenantId is not supported", true)]
        public Task<UserResource> UpdateAsync(
           UserResource user,
           UpdateUserParameters updateParams,
           string tenantId) => UpdateAsync(user, updateParams);


        /// <summary>
        /// Updates an existing user
        /// </summary>
        /// <param name="resource">The user to update</param>
        /// <param name="updateParams">The parameters to use in the update operation</param>
        /// <returns><see cref="UserResource" /></returns>
        public Task<UserResource> UpdateAsync(UserResource resource, UpdateUserParameters updateParams) =>
            UpdateAsync(resource, updateParams, (Action<CancellationOptions>)null);

        /// <summary>
        /// Updates an existing user
        /// </summary>
        /// <param name="resource">The user to update</param>
        /// <param name="updateParams">The parameters to use in the update operation</param>
        /// <param name="configure">The configuration options to apply to the request</param>
        public async Task<UserResource> UpdateAsync(
            UserResource resource,
            UpdateUserParameters updateParams,
            Action<CancellationOptions> configure)
        {
            CancellationOptions options = RequestOptionsBase.ConfiguredBy(configure);

            LinkResource updateLink = resource.GetUpdateLink();

            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            // the content is the same as creation
            string content = JsonConvert.SerializeObject(updateParams);

            // The body is sent as UTF-8 JSON through the update link, so the method and URI come
            // from the server.
            HttpRequestMessage request = updateLink.CreateRequest(
                new StringContent(content, System.Text.Encoding.UTF8, "application/json")
            );

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<UserResource>()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes an existing user
        /// </summary>
        /// <param name="user">The user to delete</param>
        /// <param name="tenantId">The unique identifier for the tenant</param>
        /// <returns><see cref="bool" /></returns>
        [Obsolete("TenantId is not supported", true)]
        public Task<bool> DeleteAsync(
           UserResource user,
           string tenantId) => DeleteAsync(user);

        /// <summary>
        /// Deletes an existing user
        /// </summary>
        /// <param name="resource">The user to delete</param>
        /// <returns><see cref="bool" /></returns>
        public Task<bool> DeleteAsync(UserResource resource) => DeleteAsync(resource, (Action<CancellationOptions>)null);

        /// <summary>
        /// Deletes an existing user
        /// </summary>
        /// <param name="resource">The user to delete</param>
        /// <param name="configure">The configuration options to apply to the request</param>
        /// <returns><see cref="bool" /></returns>
        public async Task<bool> DeleteAsync(UserResource resource, Action<CancellationOptions> configure)
        {
            CancellationOptions options = RequestOptionsBase.ConfiguredBy(configure);

            LinkResource deleteLink = resource.GetDeleteLink();

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            HttpRequestMessage request = deleteLink.CreateRequest();

            HttpResponseMessage response = await _client
                .SendAsync(request, options.CancellationToken)
                .ConfigureAwait(false);

            // As with rules, a user that is already gone counts as deleted.
            if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return true;
            }

            throw new Common.SDK.Exceptions.DetailedHttpRequestException(response);
        }

        /// <summary>
        /// Merges every page into one bag; the order of users is not preserved across pages.
        /// </summary>
        private async Task<IEnumerable<UserResource>> PageOverResults(
            PageableUserCollectionResponse result,
            Action<AccessUserQueryOptions> configure)
        {
            // For example, a total of 250 with a limit of 100 gives 3 pages. A limit of 0 gives
            // Infinity or NaN, and the int cast makes that value undefined.
            int pages = (int)Math.Ceiling((double)result.Total / result.Limit);
            // The already fetched first page is seeded here, so the loop below starts at page 1,
            // which means pages are indexed from zero.
            ConcurrentBag<UserResource> bag = new ConcurrentBag<UserResource>(result.Values);

            if (pages > 1)
            {
                ActionBlock<int> block = new ActionBlock<int>(
                    async pageNumber =>
                    {
                        // A fresh options object is made per page, so setting Page does not race
                        // between parallel workers.
                        AccessUserQueryOptions options = RequestOptions.ConfiguredBy(configure, _client);
                        options.Page = pageNumber;
                        Uri requestUri = options.RequestUri(_client, Api);

                        HttpRequestMessage request = new HttpRequestMessage
                        {
                            Method = HttpMethod.Get,
                            RequestUri = requestUri
                        };

                        PageableUserCollectionResponse response = await _client
                            .SendAsync(request, options.CancellationToken)
                            .ReadContentAsync<PageableUserCollectionResponse>()
                            .ConfigureAwait(false);

                        foreach (UserResource userResource in response.Values)
                        {
                            bag.Add(userResource);
                        }
                    },
                    new ExecutionDataflowBlockOptions
                    {
                        MaxDegreeOfParallelism = 4
                    });

                for (int page = 1; page < pages; page++)
                {
                    block.Post(page);
                }

                // Complete must come before awaiting Completion, or the await never finishes; a
                // faulting page fails the whole query.
                block.Complete();
                await block.Completion.ConfigureAwait(false);
            }

            return bag;
        }
    }
}
