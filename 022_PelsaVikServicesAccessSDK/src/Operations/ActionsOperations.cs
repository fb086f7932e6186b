/*
 * Wraps the Access service's actions endpoint for one AccessServicesClient. Listing, fetching and
 * creating build a URI from the api/v1/actions path through RequestOptions, while updating and
 * deleting follow links carried by a previously fetched ActionResource. Every request goes through
 * the shared client's SendAsync, and typed results come from ReadContentAsync, so the client
 * passed to the constructor supplies the pipeline and configuration for all calls.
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
    public class ActionsOperations
    {
        /// <summary>
        /// Owning client. It sends every request and is passed to RequestOptions so the options and
        /// URIs are built from its configuration.
        /// </summary>
        private readonly AccessServicesClient _client;

        /// <summary>
        /// Relative path of the actions collection. Single items sit below it, so id "a1" gives
        /// "api/v1/actions/a1".
        /// </summary>
        private const string Api = "api/v1/actions";

        public ActionsOperations(AccessServicesClient client)
        {
            _client = client;
        }

        public async Task<CollectionResponseResource<ActionResource>> GetAllAsync(Action<AccessOptions> configure)
        {
            // configure may adjust the options before the URI is built; the same options object
            // later supplies the cancellation token.
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            // ConfigureAwait(false) resumes off the caller's synchronization context, so callers
            // that block on the task do not deadlock.
            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<CollectionResponseResource<ActionResource>>().ConfigureAwait(false);
        }

        public async Task<ActionResource> GetAsync(string id, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, $"{Api}/{id}");
            var request = new HttpRequestMessage(HttpMethod.Get, requestUri);

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ActionResource>().ConfigureAwait(false);
        }

        public async Task<ActionResource> CreateAsync(CreateActionParameters createParams, Action<AccessOptions> configure)
        {
            var options = RequestOptions.ConfiguredBy(configure, _client);

            var requestUri = options.RequestUri(_client, Api);

            // The create parameters are serialized with Json.NET and posted as a UTF-8 JSON body
            // to the collection path.
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(JsonConvert.SerializeObject(createParams), Encoding.UTF8, "application/json")
            };

            return await _client.SendAsync(request, options.CancellationToken).ReadContentAsync<ActionResource>().ConfigureAwait(false);
        }

        public async Task<ActionResource> UpdateAsync(ActionResource resource, UpdateActionParameters updateParams, Action<CancellationOptions> configure = null)
        {
            // Update and delete take only cancellation options, because the target address comes
            // from the resource's own link rather than from Api and RequestUri.
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var link = resource.GetUpdateLink();

            // A missing link or a blank HRef throws ArgumentException before any request is sent.
            if (link == null || string.IsNullOrWhiteSpace(link.HRef))
            {
                throw new ArgumentException("Resource cannot be updated.  Missing the update link.");
            }

            var message = link.CreateRequest(JsonConvert.SerializeObject(updateParams));

            var response = await _client.SendAsync(message, options.CancellationToken).ReadContentAsync<ActionResource>().ConfigureAwait(false);

            return response;
        }

        public async Task<bool> DeleteAsync(ActionResource resource, Action<CancellationOptions> configure = null)
        {
            var options = RequestOptionsBase.ConfiguredBy(configure);

            var link = resource.GetDeleteLink();

            if (link == null || string.IsNullOrWhiteSpace(link.HRef))
            {
                throw new ArgumentException("Resource cannot be deleted.  Missing the delete link.");
            }

            var message = link.CreateRequest();

            var response = await _client.SendAsync(message, options.CancellationToken).ConfigureAwait(false);

            // A 404 counts as success, so deleting a resource that is already gone still returns
            // true. Any other non-success status throws with the response details, so this method
            // never returns false.
            if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound) return true;

            throw new DetailedHttpRequestException(response);
        }

    }
}
