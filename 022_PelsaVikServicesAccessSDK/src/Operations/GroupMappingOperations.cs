/*
 * Wraps the access service's group-mapping endpoints under api/v1/mapping as async HTTP calls:
 * list, fetch by id, create, update, delete, and read or replace a list of tenant ids. Each call
 * builds options from the caller's configure delegate. It then either turns them into a request
 * URI or takes the URL from a link on the resource. It sends through the shared client with the
 * options' cancellation token and deserializes the JSON reply. Update and delete need a resource
 * the service returned earlier, because they act only through the update or delete link that
 * resource carries.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Operations
{
    public class GroupMappingOperations
    {
        /// <summary>
        /// Relative path for every call here; RequestUri receives it, or it with a suffix, and
        /// produces the target.
        /// </summary>
        private const string Api = "api/v1/mapping";
        /// <summary>
        /// Set once by the constructor; every request goes out through its SendAsync.
        /// </summary>
        private readonly AccessServicesClient _client;

        public GroupMappingOperations(AccessServicesClient client)
        {
            _client = client;
        }

        public async Task<CollectionResponseResource<GroupMappingResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);
            var target = cfg.RequestUri(_client, Api);
            var request = new HttpRequestMessage(HttpMethod.Get, target);

            return
                await
                    _client.SendAsync(request, cfg.CancellationToken)
                        .ReadContentAsync<CollectionResponseResource<GroupMappingResource>>()
                        .ConfigureAwait(false);
        }

        public async Task<GroupMappingResource> GetAsync(string id, Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);
            // The id is inserted as-is, so id "abc" gives the relative path api/v1/mapping/abc
            // before RequestUri completes it.
            var target = cfg.RequestUri(_client, $"{Api}/{id}");
            var request = new HttpRequestMessage(HttpMethod.Get, target);

            return
                await
                    _client.SendAsync(request, cfg.CancellationToken)
                        .ReadContentAsync<GroupMappingResource>()
                        .ConfigureAwait(false);
        }

        public async Task<GroupMappingResource> CreateAsync(CreateGroupMappingParameters createParams,
            Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);

            var target = cfg.RequestUri(_client, Api);

            // The parameters are serialized with Newtonsoft and posted as a UTF-8 JSON body to the
            // collection path.
            var request = new HttpRequestMessage(HttpMethod.Post, target)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams),
                    Encoding.UTF8,
                    "application/json")
            };

            return await _client.SendAsync(request, cfg.CancellationToken)
                .ReadContentAsync<GroupMappingResource>()
                .ConfigureAwait(false);
        }

    public async Task<GroupMappingResource> UpdateAsync(GroupMappingResource resource,
        UpdateGroupMappingParameters updateParams, Action<CancellationOptions> configure = null)
    {
        // Only a cancellation token can be configured here; the target comes from the resource's
        // update link rather than from Api.
        var cfg = RequestOptionsBase.ConfiguredBy(configure);
        var updateLink = resource.GetUpdateLink();
        // A resource with no update link, or a blank href, is rejected with ArgumentException
        // before any request is sent.
        if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
        {
            throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
        }

        // The link builds the request from the serialized parameters.
        var request = updateLink.CreateRequest(JsonConvert.SerializeObject(updateParams));
        return await _client.SendAsync(request, cfg.CancellationToken)
            .ReadContentAsync<GroupMappingResource>()
            .ConfigureAwait(false);
    }

    public async Task<TenantIdsParameters> SetTenantIds(IEnumerable<string> tenantIds, Action<AccessOptions> configure = null)
    {
        var cfg = RequestOptionsBase.ConfiguredBy(configure);

        // Both tenant id calls use the same sub-path, api/v1/mapping/TenantIds.
        var target = cfg.RequestUri(_client, $"{Api}/TenantIds");

        var request = new HttpRequestMessage(HttpMethod.Post, target);
        // The sequence is copied once into a new list; a null sequence makes the List constructor
        // throw ArgumentNullException before anything is sent. The reply is read back as the same
        // parameter type.
        request.Content = new StringContent(JsonConvert.SerializeObject(new TenantIdsParameters()
        {
            TenantIds = new List<string>(tenantIds)
        }),
            Encoding.UTF8,
            "application/json");

        return await _client.SendAsync(request, cfg.CancellationToken)
            .ReadContentAsync<TenantIdsParameters>()
            .ConfigureAwait(false);
    }
        
    public async Task<TenantIdsParameters> GetTenantIds(Action<AccessOptions> configure = null)
    {
        var cfg = RequestOptionsBase.ConfiguredBy(configure);

        var target = cfg.RequestUri(_client, $"{Api}/TenantIds");

        var request = new HttpRequestMessage(HttpMethod.Get, target);

        return await _client.SendAsync(request, cfg.CancellationToken)
            .ReadContentAsync<TenantIdsParameters>()
            .ConfigureAwait(false);
    }

    public async Task<bool> DeleteAsync(GroupMappingResource resource,
            Action<CancellationOptions> configure = null)
        {
            var cfg = RequestOptionsBase.ConfiguredBy(configure);
            var deleteLink = resource.GetDeleteLink();
            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var request = deleteLink.CreateRequest();

            // The raw response is kept instead of going through ReadContentAsync, since only its
            // status decides the result.
            var response = await _client.SendAsync(request, cfg.CancellationToken).ConfigureAwait(false);

            // Not found counts as success, so deleting an already removed mapping still returns
            // true; any other failing status throws with the response attached, so false is never
            // returned.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound)
            {
                return true;
            }

            throw new DetailedHttpRequestException(response);
        }
    }
}
