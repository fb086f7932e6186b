/*
 * Sends HTTP requests for redline types through the HttpClient and formatters held by
 * RedliningServiceClient. Listing, fetching and creating build fixed relative paths under
 * api/v1/redlineTypes, while update and delete follow a link carried on the resource: the first
 * link whose Rel matches supplies both the HTTP method, from its Verb, and the target URI, from
 * its HRef. Request bodies are serialized with _client.Formatter and responses read with
 * _client.Formatters. GetCachedAsync routes lookups through one CachedLookup per instance, so its
 * results are shared only by callers using the same RedlineTypeOperations object.
 */
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Services.Common.ResourceObjects;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Redlining.SDK.Operations
{
    public class RedlineTypeOperations
    {
        private readonly RedliningServiceClient _client;
        /// <summary>
        /// Created with the instance and never replaced, so cached entries live as long as this
        /// object.
        /// </summary>
        private readonly CachedLookup<RedlineTypeResource> _cache = new CachedLookup<RedlineTypeResource>();

        public RedlineTypeOperations(RedliningServiceClient client)
        {
            _client = client;
        }

        public async Task<CollectionResponseResource<RedlineTypeResource>> GetAllAsync()
        {
            // The path is relative, so the HttpClient must have a BaseAddress for the request to
            // be resolved.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/redlineTypes");
            return await _client.Client.SendAsync(request).ReadContentAsync<CollectionResponseResource<RedlineTypeResource>>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<RedlineTypeResource> GetAsync(Guid id)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/redlineTypes/{id}");
            return await _client.Client.SendAsync(request).ReadContentAsync<RedlineTypeResource>(_client.Formatters).ConfigureAwait(false);            
        }

        /// <summary>
        /// GetAsync once per id; null when the type is not found.
        /// </summary>
        public Task<RedlineTypeResource> GetCachedAsync(Guid id) => _cache.GetAsync(id, GetAsync);

        public async Task<RedlineTypeResource> CreateAsync(ModifyRedlineTypeParameters parameters)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, $"api/v1/redlineTypes")
            {
                Content = new ObjectContent<ModifyRedlineTypeParameters>(parameters, _client.Formatter)
            };

            return await _client.Client.SendAsync(request).ReadContentAsync<RedlineTypeResource>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<RedlineTypeResource> UpdateAsync(RedlineTypeResource resource,
                                                           ModifyRedlineTypeParameters parameters)
        {
            RedlineTypeResource actionResource = null;

            // Rel is matched with ordinary string equality, so it is case-sensitive: "update"
            // would not match, and only the first matching link is used.
            var link = resource.Links.FirstOrDefault(p => p.Rel == "Update");
            if (link == null)
            {
                throw new ArgumentException(@"Resource cannot be updated. Missing the update link.");
            }

            var endpointUri = link.HRef;

            // When the link exists but its HRef is null, no request is sent and the method returns
            // null rather than throwing.
            if (endpointUri != null)
            {
                // The method name is whatever link.Verb.ToString() yields, so the server's link,
                // not this code, decides between verbs such as PUT and POST.
                var request = new HttpRequestMessage(new HttpMethod(link.Verb.ToString()), endpointUri)
                {
                    Content = new ObjectContent<ModifyRedlineTypeParameters>(parameters, _client.Formatter)
                };

                actionResource = await _client.Client.SendAsync(request)
                                              .ReadContentAsync<RedlineTypeResource>(_client.Formatters).ConfigureAwait(false);
            }

            return actionResource;
        }

        /// <summary>
        /// Gives true only when the request is sent and comes back with a success status; a null
        /// HRef or any non-success status gives false, while a missing Delete link throws
        /// ArgumentException.
        /// </summary>
        public async Task<bool> DeleteAsync(RedlineTypeResource resource)
        {
            var link = resource.Links.FirstOrDefault(p => p.Rel == "Delete");
            if (link == null)
            {
                throw new ArgumentException(@"Resource cannot be deleted. Missing the delete link.");
            }

            var endpointUri = link.HRef;

            if (endpointUri != null)
            {
                var request = new HttpRequestMessage(new HttpMethod(link.Verb.ToString()), endpointUri)
                {
                    // The whole resource being deleted is serialized as the request body.
                    Content = new ObjectContent<RedlineTypeResource>(resource, _client.Formatter)
                };

                var response = await _client.Client.SendAsync(request).ConfigureAwait(false);

                // IsSuccessStatusCode covers codes 200 to 299, so a 204 No Content counts as
                // deleted and a 404 gives false.
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
