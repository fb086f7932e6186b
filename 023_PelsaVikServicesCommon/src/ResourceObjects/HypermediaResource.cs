/*
 * Base for resources that carry their own href and a set of LinkResource links, serialized opt-in
 * for JSON and DataContract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    [DataContract]
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class HypermediaResource
    {
        [JsonProperty("href")]
        [DataMember]
        public string HRef { get; set; }

        [JsonProperty("links")]
        [DataMember]
        public HashSet<LinkResource> Links { get; set; }

        /// <summary>
        /// Excluded from JSON output.
        /// </summary>
        [JsonIgnore]
        public abstract string LinkId { get; }

        /// <summary>
        /// Links starts empty rather than null, so derived types can add links at once.
        /// </summary>
        protected HypermediaResource()
        {
            Links = new HashSet<LinkResource>();
        }
    }
}
