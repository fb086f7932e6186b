using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations
{
    /// <summary>
    /// Wraps the client endpoints. All requests go out through the shared AccessServicesClient, and
    /// tenant selection is applied by RequestOptions.
    /// </summary>
    public class ClientOperations
    {
        private readonly AccessServicesClient _client;
        /// <summary>
        /// Relative path for list and create. Per-client paths append "/{clientId}" to this.
        /// </summary>
        private const string Api = "api/v1/clients";

        public ClientOperations(AccessServicesClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Get all clients for the specified tenant.
        /// </summary>
        /// <param name="tenantId">
        ///     Optional tenant id.  When left null the current tenant will be used.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{ClientResource}"/> instance
        ///     containing the collection of clients found for the current tenant.
        /// </returns>
        public Task<CollectionResponseResource<ClientResource>> GetAllAsync(string tenantId = null)
        {
            // A null tenantId and a null application type leave both filters unset, so the request
            // targets the current tenant.
            return GetAllByApplicationTypeAsync(tenantId: tenantId);
        }

        /// <summary>
        /// Get all available clients for the current tenant.
        /// </summary>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{ClientResource}"/> instance
        ///     containing the collection of clients found for the current tenant.
        /// </returns>
        public Task<CollectionResponseResource<ClientResource>> GetAllAsync()
        {
            // The named argument selects the Action overload. Without it, a bare null would be
            // ambiguous between the string and Action overloads.
            return GetAllByApplicationTypeAsync(configure: null);
        }

        /// <summary>
        /// Get all clients that are the specified application type.
        /// </summary>
        /// <param name="applicationType">
        ///     The type of client applications to search for.
        /// </param>
        /// <param name="tenantId">
        ///     Optional tenant id.  When left null the current tenant will be used.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{ClientResource}"/> instance
        ///     containing the collection of clients found for the current tenant.
        /// </returns>
        public Task<CollectionResponseResource<ClientResource>> GetAllByApplicationTypeAsync(string applicationType = null, string tenantId = null)
        {
            // Both values are copied into the options even when null. A null leaves that filter or
            // tenant override unset.
            return GetAllByApplicationTypeAsync(cfg =>
            {
                cfg.TenantId = tenantId;
                cfg.ApplicationType = applicationType;
            });
        }

        /// <summary>
        /// Get all clients that are the specified application type.
        /// </summary>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override the tenant or limit the results.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{ClientResource}"/> instance
        ///     containing the collection of clients found for the current tenant.
        /// </returns>
        public async Task<CollectionResponseResource<ClientResource>> GetAllByApplicationTypeAsync(
            Action<AccessClientQueryOptions> configure)
        {
            // A null configure is accepted here and yields default options for the client.
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            // Only the first page is fetched here. The Total and Limit it reports decide how many
            // further pages PageOverResults requests.
            var response = await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<PageableClientCollectionResponse>()
                                 .ConfigureAwait(false);

            // The same configure delegate is passed on so every later page uses the same tenant,
            // filter and cancellation token as the first.
            var results = await PageOverResults(response, configure);

            // Only the values are returned. Paging fields from the server response are not copied,
            // and the order of values is not guaranteed.
            var packagedResponse = new CollectionResponseResource<ClientResource> {Values = results};

            return packagedResponse;
        }

        /// <summary>
        /// Get detailed information for the specified client id.
        /// </summary>
        /// <param name="clientId">
        ///     The unique identifier of the client to find.
        /// </param>
        /// <param name="tenantId">
        ///     Optional tenant id.  When left null the current tenant will be used.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="ClientResource"/> instance
        ///     containing the details of the client.
        /// </returns>
        public Task<ClientResource> GetAsync(string clientId, string tenantId = null)
        {
            return GetAsync(clientId, cfg => cfg.TenantId = tenantId);
        }

        /// <summary>
        /// Get detailed information for the specified client id.
        /// </summary>
        /// <param name="clientId">
        ///     The unique identifier of the client to find.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="ClientResource"/> instance
        ///     containing the details of the client.
        /// </returns>
        public Task<ClientResource> GetAsync(string clientId)
        {
            return GetAsync(clientId, configure: null);
        }

        /// <summary>
        /// Get detailed information for the specified client id.
        /// </summary>
        /// <param name="clientId">
        ///     The unique identifier of the client to find.
        /// </param>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override the tenant or limit the results.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="ClientResource"/> instance
        ///     containing the details of the client.
        /// </returns>
        public async Task<ClientResource> GetAsync(string clientId, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            // clientId is inserted into the path as given, without escaping, so it must already be
            // safe to use as a path segment.
            var requestUri = options.RequestUri(_client, $"api/v1/clients/{clientId}");

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ClientResource>().ConfigureAwait(false);
        }

        /// <summary>
        ///     Create a new oauth2 client.
        /// </summary>
        /// <param name="createParams">
        ///     Create client parameters.  There are different types of supported clients and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <param name="tenantId">
        ///     Optional tenant id.  When left null the current tenant will be used.
        /// </param>
        /// <returns>
        ///     Returns details of the new oauth2 client, includes the client id and secret if a one was created.
        /// </returns>
        public Task<ClientResource> CreateAsync(CreateClientParameters createParams, string tenantId = null)
        {
            return CreateAsync(createParams, cfg => cfg.TenantId = tenantId);
        }

        /// <summary>
        ///     Create a new oauth2 client.
        /// </summary>
        /// <param name="createParams">
        ///     Create client parameters.  There are different types of supported clients and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <returns>
        ///     Returns details of the new oauth2 client, includes the client id and secret if a one was created.
        /// </returns>
        public Task<ClientResource> CreateAsync(CreateClientParameters createParams)
        {
            return CreateAsync(createParams, configure: null);
        }

        /// <summary>
        ///     Create a new oauth2 client.
        /// </summary>
        /// <param name="createParams">
        ///     Create client parameters.  There are different types of supported clients and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override the tenant.
        /// </param>
        /// <returns>
        ///     Returns details of the new oauth2 client, includes the client id and secret if a one was created.
        /// </returns>
        public async Task<ClientResource> CreateAsync(CreateClientParameters createParams, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            // Parameters are serialized as a JSON body. Which fields the server requires depends
            // on the kind of client being created.
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ClientResource>().ConfigureAwait(false);
        }

        /// <summary>
        ///     Update the client.
        /// </summary>
        /// <param name="updateParams">
        ///     Update client parameters.  There are different types of supported clients and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <returns>
        ///     Returns details of the updated client.
        /// </returns>
        public Task<ClientResource> UpdateAsync(ClientResource resource, UpdateClientParameters updateParams)
        {
            return UpdateAsync(resource, updateParams, null);
        }

        /// <summary>
        ///     Update the client.
        /// </summary>
        /// <param name="updateParams">
        ///     Update client parameters.  There are different types of supported clients and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to set a cancellation token.
        /// </param>
        /// <returns>
        ///     Returns details of the updated client.
        /// </returns>
        public async Task<ClientResource> UpdateAsync(ClientResource resource, UpdateClientParameters updateParams, Action<CancellationOptions> configure)
        {
            // Only a cancellation token can be configured. The target URI comes from the
            // resource's own update link, so tenant options do not apply.
            var config = RequestOptionsBase.ConfiguredBy(configure);

            var updateLink = resource.GetUpdateLink();

            // The resource must carry a non-blank update link. A resource built by hand rather
            // than returned by the service would typically lack one.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            // The HTTP method and URI come from the link itself, so this code does not choose
            // PATCH or PUT.
            var request = updateLink.CreateRequest(JsonConvert.SerializeObject(updateParams));

            return await _client.SendAsync(request, config.CancellationToken).ReadContentAsync<ClientResource>()
                      .ConfigureAwait(false);
        }

        /// <summary>
        /// Delete the client.
        /// </summary>
        public Task<bool> DeleteAsync(ClientResource resource)
        {
            return DeleteAsync(resource, null);
        }

        /// <summary>
        /// Delete the client.
        /// </summary>
        public async Task<bool> DeleteAsync(ClientResource resource, Action<CancellationOptions> configure)
        {
            var config = RequestOptionsBase.ConfiguredBy(configure);

            // As with update, the URI comes from the resource's delete link, not from Api and the
            // id.
            var deleteLink = resource.GetDeleteLink();

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var request = deleteLink.CreateRequest();

            var response = await _client.SendAsync(request, config.CancellationToken).ConfigureAwait(false);

            // A 404 counts as success, so deleting an already-removed client returns true instead
            // of throwing.
            if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return true;
            }

            // Any other non-success status is raised as an exception, so a completed call always
            // returns true.
            throw new DetailedHttpRequestException(response);
        }

        #region Deprecated methods

        /// <summary>
        /// Update an existing client based on the supplied parameters.
        /// </summary>
        [Obsolete("Use UpdateAsync with ClientResource", true)]
        public async Task<ClientResource> UpdateAsync(
            string clientId,
            UpdateClientParameters updateParams,
            string tenantId = null)
        {
            var requestUri = RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, Api + $"/{clientId}");

            // PATCH is built by name because HttpMethod has no static Patch property on .NET
            // Standard 2.0.
            var request = new HttpRequestMessage(new System.Net.Http.HttpMethod("PATCH"), requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(updateParams), Encoding.UTF8, "application/json")
            };

            var response = await _client.SendAsync(request).ReadContentAsync<ClientResource>();

            return response;
        }

        /// <returns>True or False</returns>
        [Obsolete("Use DeleteAsync with ClientResource", true)]
        public async Task<bool> DeleteAsync(string clientId, string tenantId = null)
        {
            var requestUri = RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, Api + $"/{clientId}");

            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);

            var response = await _client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Fetches the remaining pages in parallel and merges them with the first page. Example:
        /// Total 250 and Limit 100 give Ceiling(2.5) = 3 pages, so pages 1 and 2 are requested
        /// here.
        /// </summary>
        private async Task<IEnumerable<ClientResource>> PageOverResults(PageableClientCollectionResponse response,
            Action<AccessClientQueryOptions> configure)
        {
            // The cast to double is required. Integer division would truncate 250/100 to 2 before
            // Ceiling could round it up.
            var totalPages =
                (int)Math.Ceiling((double) response.Total / response.Limit);

            // A ConcurrentBag is used because up to four page handlers add to it at once. The
            // resulting order is arbitrary.
            var results = new ConcurrentBag<ClientResource>(response.Values);

            // With a single page, or none, the first response already holds everything and no
            // extra requests are made.
            if (totalPages > 1)
            {
                // At most four page requests run at the same time.
                var pagerBlock = new ActionBlock<int>(async (int pageNumber) =>
                {
                    // Fresh options are built for each page because Page is mutated. A shared
                    // instance would let concurrent handlers overwrite each other's page number.
                    var options = RequestOptions.ConfiguredBy(configure, _client);
                    options.Page = pageNumber;
                    var requestUri = options.RequestUri(_client, Api);

                    var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

                    var pageResponse = await _client.SendAsync(request, options.CancellationToken)
                                            .ReadContentAsync<PageableClientCollectionResponse>()
                        ;

                    foreach (var device in pageResponse.Values)
                        results.Add(device);
                }, new ExecutionDataflowBlockOptions {MaxDegreeOfParallelism = 4});

                // Page numbering starts at 1 because the first response already supplied the
                // values for the page before it.
                for (var pageNumber = 1; pageNumber < totalPages; pageNumber++) pagerBlock.Post(pageNumber);

                // Complete must follow the last Post. Otherwise Completion never finishes and the
                // await below hangs.
                pagerBlock.Complete();

                // If any page request throws, the block faults and this await rethrows, so no
                // partial result is returned.
                await pagerBlock.Completion;
            }

            return results;
        }
    }
}
