/*
 * Wraps the tenant endpoints of a tenancy client as async calls that each build an HTTP request,
 * send it through the shared client and read the typed response. Reads and creation build their
 * URIs from the fixed API path. Update and delete instead follow links carried by a resource, so
 * they need a resource the server has already returned. Each public call has an overload taking a
 * configure callback whose options supply the cancellation token, and the shorter overloads pass
 * null for that callback.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.Extensions;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Common.SDK.Extensions;
using PelsaVik.Services.Tenancy.Contracts.Parameters;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK.Operations.Options;

namespace PelsaVik.Services.Tenancy.SDK.Operations
{
    public class TenantInfoOperations
    {
        /// <summary>
        /// Relative path for every URI built here; GetAsync appends the tenant id, and
        /// GetPublicAsync appends the id plus a /public segment.
        /// </summary>
        const string Api = "api/v1/tenants";
        /// <summary>
        /// Client that sends every request; TenancyServiceClient passes itself in here when it
        /// creates this object.
        /// </summary>
        readonly TenancyServiceClient _client;

        public TenantInfoOperations(TenancyServiceClient client)
        {
            _client = client;
        }

        public Task<CollectionResponseResource<TenantInfoResource>> GetAllAsync()
        {
            return GetAllAsync(null);
        }

        public async Task<CollectionResponseResource<TenantInfoResource>> GetAllAsync(
            Action<TenancyOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var uri = options.RequestUri(_client, Api);
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context.
            return await _client.SendAsync(httpRequestMessage, options.CancellationToken)
                .ReadContentAsync<CollectionResponseResource<TenantInfoResource>>()
                .ConfigureAwait(false);
        }

        public Task<TenantInfoResource> GetAsync(string tenantId)
        {
            return GetAsync(tenantId, null);
        }

        public async Task<TenantInfoResource> GetAsync(
            string tenantId,
            Action<TenancyOptions> configure)
        {
            // The configure callback goes to ConfiguredBy, and the token is the only option read
            // directly here, while the URI comes from the options' RequestUri.
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var uri = options.RequestUri(_client, $"{Api}/{tenantId}");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            return await _client.SendAsync(httpRequestMessage, options.CancellationToken)
                .ReadContentAsync<TenantInfoResource>()
                .ConfigureAwait(false);
        }

        public Task<TenantInfoResource> GetPublicAsync(string tenantId)
        {
            return GetPublicAsync(tenantId, null);
        }

        public async Task<TenantInfoResource> GetPublicAsync(
            string tenantId,
            Action<TenancyOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var uri = options.RequestUri(_client, $"{Api}/{tenantId}/public");
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, uri);
            return await _client.SendAsync(httpRequestMessage, options.CancellationToken)
                .ReadContentAsync<TenantInfoResource>()
                .ConfigureAwait(false);
        }

        public Task<TenantInfoResource> CreateAsync(
            CreateTenantInfoParameters @params)
        {
            return CreateAsync(@params, null);
        }

        public async Task<TenantInfoResource> CreateAsync(
            CreateTenantInfoParameters @params,
            Action<TenancyOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var uri = options.RequestUri(_client, Api);
            // The parameters go out as a UTF-8 JSON body serialized with Json.NET.
            var requestMessage = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(@params), Encoding.UTF8, "application/json")
            };
            return await _client.SendAsync(requestMessage, options.CancellationToken)
                .ReadContentAsync<TenantInfoResource>()
                .ConfigureAwait(false);
        }

        public Task<TenantInfoResource> UpdateAsync(TenantInfoResource resource, UpdateTenantInfoParameters @params)
        {
            return UpdateAsync(resource, @params, null);
        }

        public async Task<TenantInfoResource> UpdateAsync(TenantInfoResource resource,
            UpdateTenantInfoParameters @params, Action<TenancyOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            // The target comes from the resource's own update link rather than the API path, so a
            // resource that has no such link is rejected with ArgumentException before any request
            // is sent.
            var updateLink = resource.GetUpdateLink();
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated. Missing the update link.");
            }

            var requestMessage = updateLink.CreateRequest(JsonConvert.SerializeObject(@params));
            // Adds the resource's ETag as If-Match, so the server applies the change only while
            // the tenant still matches the version that was read.
            ConfigureHeaders(requestMessage, resource);

            return await _client.SendAsync(requestMessage, options.CancellationToken)
                .ReadContentAsync<TenantInfoResource>()
                .ConfigureAwait(false);
        }

        public async Task<TenantInfoResource> UpdateESRIServiceInfoAsync(TenantInfoResource resource,
            UpdateServiceInfoParameters @params, Action<TenancyOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            // Looks up the link by the literal name UpdateESRI; otherwise the flow matches
            // UpdateAsync, including the If-Match header. Unlike the other operations, it has no
            // overload without the configure callback.
            var updateLink = resource.GetLink("UpdateESRI");
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated. Missing the update link.");
            }

            var requestMessage = updateLink.CreateRequest(JsonConvert.SerializeObject(@params));
            ConfigureHeaders(requestMessage, resource);

            return await _client.SendAsync(requestMessage, options.CancellationToken).ReadContentAsync<TenantInfoResource>().ConfigureAwait(false);
        }

        public Task<bool> DeleteAsync(TenantInfoResource tenantInfo)
        {
            return DeleteAsync(tenantInfo, null);
        }

        public async Task<bool> DeleteAsync(TenantInfoResource tenantInfo, Action<TenancyOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);
            var deleteLink = tenantInfo.GetDeleteLink();
            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted. Missing delete link.");
            }

            // The request is built from the delete link and has no body.
            var requestMessage = deleteLink.CreateRequest();
            var response = await _client.SendAsync(requestMessage, options.CancellationToken).ConfigureAwait(false);
            // A 404 counts as success, so deleting a tenant that is already gone returns true.
            // Every other failure throws DetailedHttpRequestException, so this method never
            // returns false.
            if (response.IsSuccessStatusCode || (response.StatusCode == HttpStatusCode.NotFound))
                return true;
            throw new DetailedHttpRequestException(response);
        }

        private void ConfigureHeaders(HttpRequestMessage requestMessage, TenantInfoResource resource)
        {
            // A missing or blank ETag leaves the request unconditional; ParseAdd throws
            // FormatException if the stored value does not parse as an entity tag.
            if (!string.IsNullOrWhiteSpace(resource.Etag))
            {
                requestMessage.Headers.IfMatch.ParseAdd(resource.Etag);
            }
        }
    }
}
