/*
 * Exposes the access service's hook endpoints under api/v1/hooks as async calls to list, fetch,
 * create, update and delete hooks. Each operation has a short overload that forwards a null
 * configure delegate, so the options keep their defaults. Reads and creates build a URI from Api
 * through the configured options. Update and delete instead follow links carried by a HookResource
 * that the service returned earlier. All calls send through the one client given to the
 * constructor and pass the options' cancellation token.
 */
using System;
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
    public class HooksOperations
    {
        private const string Api = "api/v1/hooks";
        private readonly AccessServicesClient _client;

        public HooksOperations(AccessServicesClient client)
        {
            _client = client;
        }

        public Task<CollectionResponseResource<HookResource>> GetAllAsync()
        {
            // Null is forwarded so the options are built with no caller changes.
            return GetAllAsync(null);
        }

        public async Task<CollectionResponseResource<HookResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            // Options come from the delegate and the client, then supply both the target URI and
            // the cancellation token.
            var cfg = RequestOptions.ConfiguredBy(configure, _client);
            var target = cfg.RequestUri(_client, Api);
            var request = new HttpRequestMessage(HttpMethod.Get, target);

            // ConfigureAwait(false) resumes without the caller's synchronization context;
            // ReadContentAsync turns the JSON reply into the collection.
            return
                await
                    _client.SendAsync(request, cfg.CancellationToken)
                        .ReadContentAsync<CollectionResponseResource<HookResource>>()
                        .ConfigureAwait(false);
        }

        public Task<HookResource> GetAsync(string clientId)
        {
            return GetAsync(clientId, null);
        }

        public async Task<HookResource> GetAsync(string clientId, Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);
            // The client id becomes the last path segment: "web" gives api/v1/hooks/web.
            var target = cfg.RequestUri(_client, $"{Api}/{clientId}");
            var request = new HttpRequestMessage(HttpMethod.Get, target);

            return
                await
                    _client.SendAsync(request, cfg.CancellationToken)
                        .ReadContentAsync<HookResource>()
                        .ConfigureAwait(false);
        }

        public Task<HookResource> CreateAsync(CreateHookParameters createParams)
        {
            return CreateAsync(createParams, null);
        }

        public async Task<HookResource> CreateAsync(CreateHookParameters createParams, Action<AccessOptions> configure)
        {
            var cfg = RequestOptions.ConfiguredBy(configure, _client);

            var target = cfg.RequestUri(_client, Api);

            // Create posts the serialized parameters as a UTF-8 JSON body to the collection path
            // itself.
            var request = new HttpRequestMessage(HttpMethod.Post, target)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams),
                    Encoding.UTF8,
                    "application/json")
            };

            return
                await
                    _client.SendAsync(request, cfg.CancellationToken)
                        .ReadContentAsync<HookResource>()
                        .ConfigureAwait(false);
        }

        public Task<HookResource> UpdateAsync(HookResource resource, UpdateHookParameters updateParams)
        {
            return UpdateAsync(resource, updateParams, null);
        }
        
        public async Task<HookResource> UpdateAsync(HookResource resource, UpdateHookParameters updateParams, Action<CancellationOptions> configure)
        {
            // Only cancellation is configurable; no URI is built because the update link supplies
            // the target.
            var cfg = RequestOptionsBase.ConfiguredBy(configure);
            var updateLink = resource.GetUpdateLink();
            // Checking the link first means a hook without an update link fails with
            // ArgumentException and makes no network call.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            var request = updateLink.CreateRequest(JsonConvert.SerializeObject(updateParams));
            return await _client.SendAsync(request, cfg.CancellationToken)
                .ReadContentAsync<HookResource>()
                .ConfigureAwait(false);
        }

        public Task<bool> DeleteAsync(HookResource resource)
        {
            return DeleteAsync(resource, null);
        }

        public async Task<bool> DeleteAsync(HookResource resource,
            Action<CancellationOptions> configure)
        {
            var cfg = RequestOptionsBase.ConfiguredBy(configure);
            var deleteLink = resource.GetDeleteLink();
            // A missing or blank delete link is rejected in the same way before sending.
            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var request = deleteLink.CreateRequest();

            var response = await _client.SendAsync(request, cfg.CancellationToken).ConfigureAwait(false);

            // A 404 is treated like success; other non-success codes throw
            // DetailedHttpRequestException carrying the response, so callers get either true or an
            // exception.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound)
            {
                return true;
            }

            throw new DetailedHttpRequestException(response);
        }
    }
}
