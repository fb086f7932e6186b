/*
 * Client-side create, read, update and delete calls for client grants on the access service, all
 * sent through one shared AccessServicesClient. Listing, creating and fetching build URLs from the
 * constant route plus RequestOptions, with overloads that turn a tenantId or filter values into a
 * configure callback. Updating and deleting instead follow links carried by a previously fetched
 * ClientGrantResource and accept only cancellation options. Responses are deserialized with
 * ReadContentAsync, except for delete, which checks the status code itself.
 */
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
    public class ClientGrantOperations
    {
        private const string Api = "api/v1/clientgrants";
        private readonly AccessServicesClient _client;

        public ClientGrantOperations(AccessServicesClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Copies its arguments into AccessClientGrantQueryOptions. Because a parameterless
        /// overload also exists, a call to GetAllAsync() binds to that one instead, so the audience
        /// default here applies only when at least one argument is passed.
        /// </summary>
        public Task<CollectionResponseResource<ClientGrantResource>> GetAllAsync(
            string clientId = "",
            string audience = "https://services.example/api/v1/",
            string tenantId = null)
        {
            return GetAllAsync(cfg =>
            {
                cfg.ClientId = clientId;
                cfg.Audience = audience;
                cfg.TenantId = tenantId;
            });
        }

        /// <summary>
        /// Passes a null configure callback, leaving the option values to whatever ConfiguredBy
        /// sets for null.
        /// </summary>
        public Task<CollectionResponseResource<ClientGrantResource>> GetAllAsync() => GetAllAsync(null);

        public async Task<CollectionResponseResource<ClientGrantResource>> GetAllAsync(Action<AccessClientGrantQueryOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);
            var uri = options.RequestUri(_client, Api);

            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            var page = await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<ClientGrantResource>>().ConfigureAwait(false);
            // The page is returned exactly as deserialized, with no post-processing of its
            // entries.
            return page;
        }


        /// <summary>
        /// Wraps tenantId in a configure callback. A null tenantId is still assigned, so the
        /// options then carry null.
        /// </summary>
        public Task<ClientGrantResource> CreateAsync(CreateClientGrantParameters createParams, string tenantId = null) =>
            CreateAsync(createParams, cfg =>
            {
                cfg.TenantId = tenantId;
            });
        /// <summary>
        /// The cast selects the Action&lt;AccessOptions&gt; overload. A bare null would match both
        /// this overload and the string tenantId one, and the call would fail to compile as
        /// ambiguous.
        /// </summary>
        public Task<ClientGrantResource> CreateAsync(CreateClientGrantParameters createParams) => CreateAsync(createParams, (Action<AccessOptions>)null);

        public async Task<ClientGrantResource> CreateAsync(CreateClientGrantParameters createParams, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);
            var uri = options.RequestUri(_client, Api);

            // The parameters are serialized with Newtonsoft.Json into a UTF-8 JSON body and sent
            // as a POST to the collection route.
            var request = new HttpRequestMessage(HttpMethod.Post, uri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ClientGrantResource>().ConfigureAwait(false);
        }


        public Task<ClientGrantResource> GetAsync(string clientId, string tenantId = null) =>
            GetAsync(clientId, cfg =>
            {
                cfg.TenantId = tenantId;
            });

        public Task<ClientGrantResource> GetAsync(string clientId) => GetAsync(clientId, (Action<AccessOptions>)null);

        public async Task<ClientGrantResource> GetAsync(string clientId, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            // The clientId is appended to the route as a path segment, so the lookup is by client
            // id, not by grant id.
            var uri = options.RequestUri(_client, Api + "/" + clientId);

            var request = new HttpRequestMessage(HttpMethod.Get, uri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ClientGrantResource>().ConfigureAwait(false);
        }

        public Task<ClientGrantResource> UpdateAsync(ClientGrantResource resource, UpdateClientGrantParameters updateParams)
            => UpdateAsync(resource, updateParams, null);

        public async Task<ClientGrantResource> UpdateAsync(ClientGrantResource resource,
            UpdateClientGrantParameters updateParams,
            Action<CancellationOptions> configure)
        {
            // RequestOptionsBase is used because only cancellation can be configured here. The
            // target of the request comes from the resource's update link, not from Api.
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var link = resource.GetUpdateLink();
            // A resource with no update link, or with a blank href, is rejected before any request
            // is sent.
            if (link == null || string.IsNullOrWhiteSpace(link.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            var request = link.CreateRequest(new StringContent(JsonConvert.SerializeObject(updateParams), Encoding.UTF8, "application/json"));

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ClientGrantResource>().ConfigureAwait(false);
        }

        public Task<bool> DeleteAsync(ClientGrantResource resource) => DeleteAsync(resource, null);

        public async Task<bool> DeleteAsync(ClientGrantResource resource, Action<CancellationOptions> configure)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var link = resource.GetDeleteLink();
            if (link == null || string.IsNullOrWhiteSpace(link.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var request = link.CreateRequest();

            var response = await _client.SendAsync(request, options.CancellationToken).ConfigureAwait(false);
            // A 404 counts as success, so deleting a grant that is already gone returns true. Any
            // other non-success status throws DetailedHttpRequestException, so this overload never
            // returns false.
            if (response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return true;
            }

            throw new DetailedHttpRequestException(response);

        }

        /// <summary>
        /// Marked obsolete with error set, so any call to this id-based overload fails to compile.
        /// It sends a PATCH to the id route.
        /// </summary>
        [Obsolete("Use UpdateAsync with ClientGrantResource", error: true)]
        public async Task<ClientGrantResource> UpdateAsync(string clientGrantId, UpdateClientGrantParameters updateParams, string tenantId = null)
        {
            var uri = RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, Api + "/" + clientGrantId);
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), uri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(updateParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request).ReadContentAsync<ClientGrantResource>();
        }

        [Obsolete("Use DeleteAsync with ClientGrantResource", error: true)]
        public async Task<bool> DeleteAsync(string clientGrantId, string tenantId = null)
        {
            var uri = RequestOptions.ConfiguredBy<AccessOptions>(null, _client).RequestUri(_client, Api + "/" + clientGrantId);
            var request = new HttpRequestMessage(HttpMethod.Delete, uri);

            var response = await _client.SendAsync(request);
            // Unlike the link-based delete, any non-success status here, including 404, returns
            // false instead of throwing.
            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            return false;
        }
    }
}
