/*
 * Wraps the service's redline endpoints and the transactions nested under each redline, using the
 * shared RedliningServiceClient for transport and serialization. Id lookups, creation and
 * transaction access by id build fixed api/v1/redlines paths. Deletion and one transaction-listing
 * overload follow links read from a fetched RedlineResource. GetCachedAsync hands GetAsync to a
 * lookup cache owned by this instance, so cached reads go through the same request code as
 * uncached ones.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using PelsaVik.Redlining.Contracts.Parameters;
using PelsaVik.Redlining.Contracts.Resources;
using PelsaVik.Redlining.SDK;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.Redlining.SDK.Operations
{
    public class RedlineOperations
    {
        private readonly RedliningServiceClient _client;
        /// <summary>
        /// The cache is created with this object and never replaced, so it lives as long as this
        /// RedlineOperations. RedliningServiceClient builds exactly one of these, in its
        /// constructor.
        /// </summary>
        private readonly CachedLookup<RedlineResource> _cache = new CachedLookup<RedlineResource>();

        public RedlineOperations(RedliningServiceClient client)
        {
            _client = client;
        }

        public async Task<CollectionResponseResource<RedlineResource>> GetAllAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/redlines");
            // ReadContentAsync is chained directly onto the send task, with no separate await of
            // the response.
            return await _client.Client.SendAsync(request).ReadContentAsync<CollectionResponseResource<RedlineResource>>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<RedlineResource> GetAsync(Guid redlineId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/redlines/{redlineId}");
            return await _client.Client.SendAsync(request).ReadContentAsync<RedlineResource>(_client.Formatters).ConfigureAwait(false);
        }

        /// <summary>
        /// GetAsync once per id; null when the redline is not found.
        /// </summary>
        public Task<RedlineResource> GetCachedAsync(Guid redlineId) => _cache.GetAsync(redlineId, GetAsync);

        public async Task<RedlineResource> CreateAsync(CreateRedlineParameters parameters)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "api/v1/redlines")
            {
                Content = new ObjectContent<CreateRedlineParameters>(parameters, _client.Formatter)
            };

            return await _client.Client.SendAsync(request).ReadContentAsync<RedlineResource>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<bool> DeleteAsync(RedlineResource resource)
        {
            var deleteLink = resource.Links.FirstOrDefault(p => p.Rel == "Delete");
            // The Rel compare is exact and case-sensitive. A missing link throws, while a link
            // without an HRef just returns false.
            if (deleteLink == null) throw new ArgumentException($"Resource cannot be deleted. Missing the delete link.");

            var uri = deleteLink.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(deleteLink.Verb.ToString());

                // Unlike assignment deletion, this delete request carries the redline itself,
                // serialized with the client's Formatter, as its body.
                var deleteRequest = new HttpRequestMessage(method, uri)
                {
                    Content = new ObjectContent<RedlineResource>(resource, _client.Formatter)
                };
                var response = await _client.Client.SendAsync(deleteRequest).ConfigureAwait(false);
                // Any non-success status returns false without reading the response body.
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<CollectionResponseResource<RedlineTransactionResource>> GetTransactionsAsync(Guid redlineId)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/redlines/{redlineId}/transactions");
            return await _client.Client.SendAsync(request).ReadContentAsync<CollectionResponseResource<RedlineTransactionResource>>(_client.Formatters).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the URL and verb from the resource's GetTransactions link, so the service controls
        /// the address, unlike the overload that builds the path from an id.
        /// </summary>
        public async Task<CollectionResponseResource<RedlineTransactionResource>> GetTransactionsAsync(RedlineResource resource)
        {
            var relation = "GetTransactions";
            var link = resource.Links.FirstOrDefault(p => p.Rel == relation);
            if (link == null) throw new ArgumentException($"Cannot retrieve transactions for redline resource. Missing the {relation} link.");

            var uri = link.HRef;
            if (uri != null)
            {
                var method = new HttpMethod(link.Verb.ToString());
                var request = new HttpRequestMessage(method, uri);
                return await _client.Client.SendAsync(request).ReadContentAsync<CollectionResponseResource<RedlineTransactionResource>>(_client.Formatters).ConfigureAwait(false);
            }
            
            // When the link exists but has no HRef, the caller gets an empty collection instead of
            // null.
            return new CollectionResponseResource<RedlineTransactionResource>();
        }

        public async Task<RedlineTransactionResource> GetTransactionAsync(Guid redlineId, Guid transactionId)
        {
            // The transaction is addressed beneath its parent redline, so both ids must belong
            // together.
            var request = new HttpRequestMessage(HttpMethod.Get, $"api/v1/redlines/{redlineId}/transactions/{transactionId}");
            return await _client.Client.SendAsync(request).ReadContentAsync<RedlineTransactionResource>(_client.Formatters).ConfigureAwait(false);
        }

        public async Task<RedlineTransactionResource> CreateTransactionAsync(Guid redlineId, CreateRedlineTransactionParameters parameters)
        {
            // Posts to the parent redline's transactions path, with the parameters as the
            // serialized body.
            var request = new HttpRequestMessage(HttpMethod.Post, $"api/v1/redlines/{redlineId}/transactions")
            {
                Content = new ObjectContent<CreateRedlineTransactionParameters>(parameters, _client.Formatter)
            };

            return await _client.Client.SendAsync(request).ReadContentAsync<RedlineTransactionResource>(_client.Formatters).ConfigureAwait(false);
        }
    }
}
