using System;
using System.Net.Http;
using System.Threading.Tasks;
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
    /// Wraps the device credential endpoints. Listing can be narrowed to a user and tenant, and
    /// deletion uses the resource's own link.
    /// </summary>
    public class DeviceCredentialOperations
    {
        private readonly AccessServicesClient _client;
        private const string Api = "api/v1/devicecredentials";

        public DeviceCredentialOperations(AccessServicesClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Get all the device credentials associated with the specified user id.
        /// </summary>
        /// <param name="tenantId">
        ///     Optional tenant id.  When left null the current tenant will be used.
        /// </param>
        /// <param name="userId">
        ///     The user identifier.  When left to null the current user will be used.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{DeviceCredentialResource}"/> instance
        ///     containing the collection of device credentials found for the specified user id.
        /// </returns>
        public Task<CollectionResponseResource<DeviceCredentialResource>> GetAllAsync(string userId, string tenantId = null)
        {
            // A null userId or tenantId leaves that override unset, so the current user or tenant
            // applies.
            return GetAllAsync(cfg =>
            {
                cfg.TenantId = tenantId;
                cfg.UserId = userId;
            });
        }

        /// <summary>
        /// Get all the device credentials associated with the specified user id.
        /// </summary>
        /// <param name="userId">
        ///     The user identifier.  When left to null the current user will be used.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{DeviceCredentialResource}"/> instance
        ///     containing the collection of device credentials found for the specified user id.
        /// </returns>
        public Task<CollectionResponseResource<DeviceCredentialResource>> GetAllAsync(string userId)
        {
            // The tenant is left unset here, so the current tenant is used.
            return GetAllAsync(cfg => cfg.UserId = userId);
        }

        /// <summary>
        /// Gets device credentials based on the optional userId filter, with
        /// the pagination result being limited by the specified number of 
        /// parameters.
        /// </summary>
        /// <param name="configure">
        ///     The configuration parameters for the request,
        ///     e.g., to override tenant, user or limit the results.
        /// </param>
        /// <returns>
        ///     Returns a <see cref="CollectionResponseResource{DeviceCredentialResource}"/> instance
        ///     containing the collection of device credentials based on the specified filter.
        /// </returns>
        public async Task<CollectionResponseResource<DeviceCredentialResource>> GetAllAsync(Action<DeviceOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            // A single request is made. Results beyond the server's page limit are not fetched.
            return (await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<DeviceCredentialResource>>()
                .ConfigureAwait(false));
        }

        #region Obsolete methods

        /// <returns>True or False</returns>
        [Obsolete("Use DeleteAsync with the resource, TenantId is not required", true)]
        public async Task<bool> DeleteAsync(DeviceCredentialResource deviceCredential, string tenantId)
        {
            var requestUri = RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, Api + $"/{deviceCredential.Id}");

            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);

            var response = await _client.SendAsync(request);

            // Any failure status, including 404, returns false rather than throwing.
            return response.IsSuccessStatusCode;
        }

        #endregion

        /// <summary>
        /// Delete the device credential.
        /// </summary>
        public Task<bool> DeleteAsync(DeviceCredentialResource resource)
        {
            return DeleteAsync(resource, configure: null);
        }

        /// <summary>
        /// Delete the device credential.
        /// </summary>
        public async Task<bool> DeleteAsync(DeviceCredentialResource resource, Action<CancellationOptions> configure)
        {
            var config = RequestOptionsBase.ConfiguredBy(configure);

            // The delete URI comes from the resource, so no tenant is needed.
            var deleteLink = resource.GetDeleteLink();

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var request = deleteLink.CreateRequest();

            var response = await _client.SendAsync(request, config.CancellationToken).ConfigureAwait(false);

            // A 404 counts as success, so deleting an already-removed credential returns true.
            if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return true;
            }

            // Other failure statuses throw, so a completed call always returns true.
            throw new DetailedHttpRequestException(response);
        }
    }
}
