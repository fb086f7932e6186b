/*
 * Hypermedia envelope holding a list under "values". Its link id is always empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    public class CollectionResponseResource<T> : HypermediaResource
    {
        [JsonProperty("values")]
        public IEnumerable<T> Values { get; set; }

        public override string LinkId => "";
    }
}
