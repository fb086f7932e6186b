/*
 * Groups a blob access token with the container, URI and blob name it pertains to; blobUri is
 * parsed into a Uri object.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System;
    using Newtonsoft.Json;

    public class BlobAccessTokenResource
    {
        [JsonProperty("blobAccessToken")]
        public string BlobAccessToken { get; set; }

        [JsonProperty("blobContainer")]
        public string BlobContainer { get; set; }

        [JsonProperty("blobUri")]
        public Uri BlobUri { get; set; }

        [JsonProperty("blobName")]
        public string BlobName { get; set; }
    }
}
