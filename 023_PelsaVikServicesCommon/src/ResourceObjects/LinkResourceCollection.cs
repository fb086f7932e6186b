using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelsaVik.Services.Common.ResourceObjects
{
    /// <summary>
    /// Subclasses supply LinkId, which stays out of the JSON.
    /// </summary>
    public abstract class LinkResourceCollection
    {
        protected LinkResourceCollection()
        {
            // Starts with an empty set so a freshly built resource serializes "links" as an empty
            // array instead of null; the public setter can still replace it with null.
            Links = new HashSet<LinkResource>();
        }

        /// <summary>
        /// Gets the Link Identifier (target resource identifier).
        /// </summary>
        [JsonIgnore]
        public abstract string LinkId { get; }

        /// <summary>
        /// Gets or sets the HREF URI.
        /// </summary>
        [JsonProperty("href")]
        public string HRef { get; set; }

        /// <summary>
        /// Gets or sets links.
        /// </summary>
        [JsonProperty("links")]
        public HashSet<LinkResource> Links { get; set; }
    }
}
