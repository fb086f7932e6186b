/*
 * Carries one stored entry: its key, an arbitrary JSON value, flags for attachment and encryption,
 * and an optional timestamp and etag.
 */
namespace PelsaVik.KvStorage.Contracts.Resources
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class KeyValueResource
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public JToken Value { get; set; }

        [JsonProperty("hasAttachment")]
        public bool HasAttachment { get; set; }

        /// <summary>
        /// Omitted from JSON when null, so absent metadata produces no property rather than a null
        /// one.
        /// </summary>
        [JsonProperty("ts", NullValueHandling = NullValueHandling.Ignore)]
        public DateTimeOffset? Timestamp { get; set; }

        [JsonProperty("etag", NullValueHandling = NullValueHandling.Ignore)]
        public string ETag { get; set; }

        [JsonProperty("isEncrypted")]
        public bool IsEncrypted { get; set; }
    }
}
