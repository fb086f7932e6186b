/*
 * Adds a "continuationToken" string alongside the values of a collection envelope.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects.DocumentDb
{
    public class PageableCollectionResponseResource<T> : CollectionResponseResource<T>
    {
        [JsonProperty("continuationToken")]
        public string ContinuationToken { get; set; }
    }
}
