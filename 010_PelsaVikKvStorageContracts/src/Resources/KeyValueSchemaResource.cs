/*
 * Carries a keyed entry whose value must be a JSON object rather than any token, with optional
 * timestamp and etag.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class KeyValueSchemaResource
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public JObject Value { get; set; }

        /// <summary>
        /// A null timestamp or etag is left out of the serialized output.
        /// </summary>
        [JsonProperty("ts", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? Timestamp { get; set; }

        [JsonProperty("etag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }
    }
}
