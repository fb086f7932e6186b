using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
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
    /// Wraps the OAuth2 provider connection endpoints. Which connections a caller sees depends on
    /// their role, as described on GetAllAsync.
    /// </summary>
    public class ConnectionsOperations
    {
        /// <summary>
        /// Relative path for list and create. Single-connection paths append "/{id}".
        /// </summary>
        private const string Api = "api/v1/connections/oauth2";
        private readonly AccessServicesClient _client;

        public ConnectionsOperations(AccessServicesClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Get all the available connections for the current user.
        /// Super-admins will get Oauth2 connections for the current tenant.
        /// Tenant-admins will get Oauth2 connections for the current tenant.
        /// Users will get their own Oauth2 connections for the current tenant.
        /// </summary>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{ConnectionResource}"/> instance
        ///     containing the collection of <see cref="ConnectionResource"/> connections.
        /// </returns>
        public Task<CollectionResponseResource<ConnectionResource>> GetAllAsync()
        {
            // The bare null resolves to the Action overload because it is the only two-argument...
            // only one-parameter overload besides this one.
            return GetAllAsync(null);
        }

        /// <summary>
        /// Get all the available connections for the current user.
        /// Super-admins will get Oauth2 connections for the current tenant.
        /// Tenant-admins will get Oauth2 connections for the current tenant.
        /// Users will get their own Oauth2 connections for the current tenant.
        /// </summary>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override the tenant or limit the results.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{ConnectionResource}"/> instance
        ///     containing the collection of <see cref="ConnectionResource"/> connections.
        /// </returns>
        public async Task<CollectionResponseResource<ConnectionResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            // The whole list is returned from one request, with no paging over further pages as
            // the client list has.
            return (await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<ConnectionResource>>()
                .ConfigureAwait(false));
        }

        /// <summary>
        /// Get Oauth2 connection for the specified connection id.
        /// </summary>
        /// <param name="clientId">
        ///     The unique connection identifier.
        /// </param>
        /// <returns>
        ///     Returns the details of the <see cref="ConnectionResource"/> connection.
        /// </returns>
        public Task<ConnectionResource> GetAsync(string clientId)
        {
            // The parameter is named clientId but is used as the connection identifier in the
            // path.
            return GetAsync(clientId, null);
        }

        /// <summary>
        /// Get Oauth2 connection for the specified connection id.
        /// </summary>
        /// <param name="clientId">
        ///     The unique connection identifier.
        /// </param>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override the tenant or limit the results.
        /// </param>
        /// <returns>
        ///     Returns the details of the <see cref="ConnectionResource"/> connection.
        /// </returns>
        public async Task<ConnectionResource> GetAsync(string clientId, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            // The id is inserted into the path without escaping.
            var requestUri = options.RequestUri(_client, $"{Api}/{clientId}");

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ConnectionResource>().ConfigureAwait(false);
        }

        /// <summary>
        ///     Create a new oauth2 connection.
        /// </summary>
        /// <param name="createParams">
        ///     Create connection parameters.  There are different types of oauth2 providers and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <returns>
        ///     Returns details of the connection created.
        /// </returns>
        public Task<ConnectionResource> CreateAsync(CreateConnectionParameters createParams)
        {
            return CreateAsync(createParams, null);
        }

        /// <summary>
        ///     Create a new oauth2 connection.
        /// </summary>
        /// <param name="createParams">
        ///     Create connection parameters.  There are different types of supported connections and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override the tenant.
        /// </param>
        /// <returns>
        ///     Returns details of the connection created.
        /// </returns>
        public async Task<ConnectionResource> CreateAsync(CreateConnectionParameters createParams, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ConnectionResource>().ConfigureAwait(false);
        }

        /// <summary>
        ///     Update the connection with the new parameters.
        /// </summary>
        /// <param name="resource">
        ///     The connection resource to update.
        /// </param>
        /// <param name="updateParams">
        ///     Update connection parameters.  There are different types of oauth2 providers and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <returns>
        ///     Returns details of the updated connection.
        /// </returns>
        public Task<ConnectionResource> UpdateAsync(ConnectionResource resource, UpdateConnectionParameters updateParams)
        {
            return UpdateAsync(resource, updateParams, null);
        }

        /// <summary>
        ///     Update the connection with the new parameters.
        /// </summary>
        /// <param name="resource">
        ///     The connection resource to update.
        /// </param>
        /// <param name="updateParams">
        ///     Update connection parameters.  There are different types of oauth2 providers and
        ///     the combination of parameters that are required will vary.
        /// </param>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to set a cancellation token.
        /// </param>
        /// <returns>
        ///     Returns details of the updated connection.
        /// </returns>
        public async Task<ConnectionResource> UpdateAsync(ConnectionResource resource, UpdateConnectionParameters updateParams, Action<CancellationOptions> configure)
        {
            // Only cancellation can be configured. The target URI comes from the resource's update
            // link, not from Api.
            var config = RequestOptionsBase.ConfiguredBy(configure);

            var updateLink = resource.GetUpdateLink();

            // The resource must carry a non-blank update link, as returned by the service.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            // The method and URI come from the link, and the parameters are sent as serialized
            // JSON.
            var request = updateLink.CreateRequest(JsonConvert.SerializeObject(updateParams));

            return await _client.SendAsync(request, config.CancellationToken).ReadContentAsync<ConnectionResource>()
                                .ConfigureAwait(false);
        }

        /// <summary>
        /// Delete the connection.
        /// </summary>
        public Task<bool> DeleteAsync(ConnectionResource resource)
        {
            return DeleteAsync(resource, null);
        }

        /// <summary>
        /// Delete the connection.
        /// </summary>
        public async Task<bool> DeleteAsync(ConnectionResource resource, Action<CancellationOptions> configure)
        {
            var config = RequestOptionsBase.ConfiguredBy(configure);

            // The delete URI also comes from the resource, so tenant options do not apply.
            var deleteLink = resource.GetDeleteLink();

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var request = deleteLink.CreateRequest();

            var response = await _client.SendAsync(request, config.CancellationToken).ConfigureAwait(false);

            // A 404 counts as success, so repeating a delete for a connection that is already gone
            // returns true.
            if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return true;
            }

            // All other failure statuses throw, so a completed call always returns true.
            throw new DetailedHttpRequestException(response);
        }
    }
}
