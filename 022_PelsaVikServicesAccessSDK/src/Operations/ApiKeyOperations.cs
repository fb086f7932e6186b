/*
 * Wraps the Access service's API key endpoint for one AccessServicesClient, and serves as the
 * lookup AccessServicesClient uses to resolve user IDs ending in @clients. Each operation has
 * convenience overloads that take an optional tenant ID, or nothing, and forward to one version
 * taking a configure delegate. That version builds options, composes a URI under api/v1/apikeys
 * and sends the request through the shared client. Update and delete work from links on a fetched
 * ApiKeyResource, and the older ID-based versions are marked obsolete as errors.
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
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Common.SDK.Exceptions;
using Newtonsoft.Json;
using static PelsaVik.Services.Access.SDK.Operations.Options.AccessOptions;

namespace PelsaVik.Services.Access.SDK.Operations
{
    public class ApiKeyOperations
    {
        private readonly AccessServicesClient _client;

        private const string Api = "api/v1/apikeys";

        public ApiKeyOperations(AccessServicesClient client)
        {
            _client = client;
        }


        /// <summary>
        /// Sets TenantId on the options even when tenantId is null, whereas the parameterless
        /// overload passes no configure delegate at all.
        /// </summary>
        public Task<CollectionResponseResource<ApiKeyResource>> GetAllAsync(string tenantId = null)
        {
            return GetAllAsync(cfg => cfg.TenantId = tenantId);
        }

        /// <summary>
        /// A call with no arguments binds here rather than to the optional-parameter overload,
        /// because C# prefers the candidate that needs no defaults filled in.
        /// </summary>
        public Task<CollectionResponseResource<ApiKeyResource>> GetAllAsync()
        {
            // The cast selects the delegate overload; a bare null would be ambiguous with the
            // string tenantId overload.
            return GetAllAsync((Action<AccessOptions>) null);
        }

        public async Task<CollectionResponseResource<ApiKeyResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, $"{Api}");
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<ApiKeyResource>>().ConfigureAwait(false);
        }

        public Task<ApiKeyResource> GetAsync(string clientId, string tenantId = null)
        {
            return GetAsync(clientId, cfg => cfg.TenantId = tenantId);
        }

        public Task<ApiKeyResource> GetAsync(string clientId)
        {
            return GetAsync(clientId, (Action<AccessOptions>) null);
        }

        public async Task<ApiKeyResource> GetAsync(string clientId, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            // The ID is interpolated as given, so clientId "abc" gives the path
            // "api/v1/apikeys/abc".
            var requestUri = options.RequestUri(_client, $"{Api}/{clientId}");
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ApiKeyResource>().ConfigureAwait(false);
        }

        public Task<ApiKeyResource> CreateAsync(CreateApiKeyParameters createParams, string tenantId = null)
        {
            return CreateAsync(createParams, cfg => cfg.TenantId = tenantId);
        }

        public Task<ApiKeyResource> CreateAsync(CreateApiKeyParameters createParams)
        {
            return CreateAsync(createParams, (Action<AccessOptions>) null);
        }

        public async Task<ApiKeyResource> CreateAsync(CreateApiKeyParameters createParams, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            // The parameters are serialized with Json.NET and posted as a UTF-8 JSON body to the
            // collection path.
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ApiKeyResource>().ConfigureAwait(false);
        }

        /// <summary>
        /// Because the error flag is set, any call to this method fails to compile. Its body sends
        /// a PATCH to the ID-based path.
        /// </summary>
        [Obsolete("Use UpdateAsync with ApiKeyResource", true)]
        public async Task<ApiKeyResource> UpdateAsync(string clientId, UpdateApiKeyParameters updateParams, string tenantId = null)
        {
            var requestUri = RequestOptions.ConfiguredBy((Action<AccessOptions>) null, _client).RequestUri(_client, $"{Api}/{clientId}");

            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(updateParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request).ReadContentAsync<ApiKeyResource>();
        }

        /// <summary>
        /// Calling this is also a compile error. Unlike the link-based DeleteAsync, it reports any
        /// non-success status, including 404, as false instead of throwing.
        /// </summary>
        [Obsolete("Use DeleteAsync with ApiKeyResource", true)]
        public async Task<bool> DeleteAsync(string clientId, string tenantId = null)
        {
            var requestUri = RequestOptions.ConfiguredBy((Action<AccessOptions>) null, _client).RequestUri(_client, $"{Api}/{clientId}");

            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri);

            var response = await _client.SendAsync(request);

            if (response.IsSuccessStatusCode) return true;

            return false;
        }

        public Task<ApiKeyResource> UpdateAsync(ApiKeyResource resource, UpdateApiKeyParameters updateParams)
        {
            return UpdateAsync(resource, updateParams, (Action<CancellationOptions>) null);
        }

        public async Task<ApiKeyResource> UpdateAsync(ApiKeyResource resource, UpdateApiKeyParameters updateParams, Action<CancellationOptions> configure)
        {
            // These options carry only cancellation; the target address comes from the resource's
            // update link, not from Api.
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var link = resource.GetUpdateLink();

            // A missing link or a blank HRef throws ArgumentException before anything is sent.
            if (link == null || string.IsNullOrWhiteSpace(link.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            // The link creates the request itself, with the serialized parameters as its body.
            var message = link.CreateRequest(JsonConvert.SerializeObject(updateParams));

            var response = await _client.SendAsync(message, options.CancellationToken).ReadContentAsync<ApiKeyResource>().ConfigureAwait(false);

            return response;
        }

        public Task<bool> DeleteAsync(ApiKeyResource resource)
        {
            return DeleteAsync(resource, (Action<CancellationOptions>) null);
        }

        public async Task<bool> DeleteAsync(ApiKeyResource resource, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var link = resource.GetDeleteLink();

            if (link == null || string.IsNullOrWhiteSpace(link.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var message = link.CreateRequest();

            var response = await _client.SendAsync(message, options.CancellationToken).ConfigureAwait(false);

            // A 404 counts as deleted, so repeating a delete returns true. Other failures throw
            // DetailedHttpRequestException built from the response, so this overload never returns
            // false.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound) return true;

            throw new DetailedHttpRequestException(response);
        }
    }
}
