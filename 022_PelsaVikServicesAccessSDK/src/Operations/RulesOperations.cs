/*
 * Wraps the rules endpoint: list, fetch by id, create, update and delete, all sent through the
 * shared AccessServicesClient. Each short overload passes a null configure action to a full
 * overload, which builds options and a request and then awaits SendAsync with the options'
 * cancellation token. List, fetch and create address the fixed rules path, while update and delete
 * follow links carried on a RuleResource, so they need a resource the service returned. Delete
 * checks the raw status rather than reading content.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK.Operations.Options;
using PelsaVik.Services.Common;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Services.Access.SDK.Operations
{
    public class RulesOperations
    {
        /// <summary>
        /// A relative path that RequestUri turns into a full address; GetAsync appends the id as
        /// one more segment.
        /// </summary>
        private const string Api = "api/v1/rules";
        /// <summary>
        /// Every request in this class goes out through this client's SendAsync.
        /// </summary>
        private readonly AccessServicesClient _client;

        public RulesOperations(AccessServicesClient client) => _client = client;

        public Task<CollectionResponseResource<RuleResource>> GetAllAsync() => GetAllAsync(null);

        public async Task<CollectionResponseResource<RuleResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            // The parameterless overload passes null for configure; the client is handed over
            // alongside it.
            AccessOptions options = RequestOptions.ConfiguredBy(configure, _client);

            Uri requestUri = options.RequestUri(_client, Api);

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = requestUri
            };

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<CollectionResponseResource<RuleResource>>()
                .ConfigureAwait(false);
        }

        public Task<RuleResource> GetAsync(string clientId) => GetAsync(clientId, null);

        public async Task<RuleResource> GetAsync(string clientId, Action<AccessOptions> configure)
        {
            AccessOptions options = RequestOptions.ConfiguredBy(configure, _client);

            // For id "r1" this yields the path api/v1/rules/r1.
            Uri requestUri = options.RequestUri(_client, $"{Api}/{clientId}");

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Get,
                RequestUri = requestUri
            };

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<RuleResource>()
                .ConfigureAwait(false);
        }

        public Task<RuleResource> CreateAsync(Contracts.Parameters.CreateRuleParameters createParams) =>
            CreateAsync(createParams, null);

        public async Task<RuleResource> CreateAsync(Contracts.Parameters.CreateRuleParameters createParams, Action<AccessOptions> configure)
        {
            AccessOptions options = RequestOptions.ConfiguredBy(configure, _client);

            Uri requestUri = options.RequestUri(_client, Api);

            // The parameters are serialized with Newtonsoft's default settings and sent as a UTF-8
            // JSON body.
            string content = JsonConvert.SerializeObject(createParams);

            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = requestUri,
                Content = new StringContent(content, System.Text.Encoding.UTF8, "application/json")
            };

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<RuleResource>()
                .ConfigureAwait(false);
        }

        public Task<RuleResource> UpdateAsync(
            RuleResource resource,
            Contracts.Parameters.UpdateRuleParameters updateParams) =>
            UpdateAsync(resource, updateParams, null);

        public async Task<RuleResource> UpdateAsync(
            RuleResource resource,
            Contracts.Parameters.UpdateRuleParameters updateParams,
            Action<CancellationOptions> configure)
        {
            // No client or base path is needed here, because the address comes from the resource's
            // link; only the cancellation token is read.
            CancellationOptions options = RequestOptionsBase.ConfiguredBy(configure);

            LinkResource updateLink = resource.GetUpdateLink();

            // A null link or a blank href stops the call with ArgumentException before anything is
            // sent.
            if (updateLink == null || string.IsNullOrWhiteSpace(updateLink.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            // the content is the same as creation
            string content = JsonConvert.SerializeObject(updateParams);

            // The link builds the request, so the method and address come from the resource rather
            // than from Api.
            HttpRequestMessage request = updateLink.CreateRequest(content);

            return await _client
                .SendAsync(request, options.CancellationToken)
                .ReadContentAsync<RuleResource>()
                .ConfigureAwait(false);
        }

        public Task<bool> DeleteAsync(RuleResource resource) => DeleteAsync(resource, null);

        public async Task<bool> DeleteAsync(RuleResource resource, Action<CancellationOptions> configure)
        {
            CancellationOptions options = RequestOptionsBase.ConfiguredBy(configure);

            LinkResource deleteLink = resource.GetDeleteLink();

            if (deleteLink == null || string.IsNullOrWhiteSpace(deleteLink.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            HttpRequestMessage request = deleteLink.CreateRequest();

            // The raw response is kept so its status code can be checked instead of read as
            // content.
            HttpResponseMessage response = await _client
                .SendAsync(request, options.CancellationToken)
                .ConfigureAwait(false);

            // A 404 counts as success: a rule that is already gone is treated as deleted, so
            // repeating a delete still returns true.
            if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return true;
            }

            // Any other status, such as 500, throws; the method never returns false.
            throw new Common.SDK.Exceptions.DetailedHttpRequestException(response);
        }
    }
}
