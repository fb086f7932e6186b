/*
 * Adds a continuationToken string to the base collection response.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class PageableCollectionResponse<T> : CollectionResponseResource<T>
    {
        [JsonProperty("continuationToken")]
        public string ContinuationToken { get; set; }
    }
}
