/*
 * One page of users returned by the service. It carries the paging figures start, limit, length
 * and total alongside the user resources in values.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Services.Access.SDK.Resources
{
    public class PagableUserCollectionResponse : HypermediaResource
    {
        [JsonProperty("start")]
        public int Start { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }

        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("values")]
        public IEnumerable<UserResource> Values { get; set; }

        public override string LinkId
        {
            // Returns an empty string, so the page itself supplies no id for its links.
            get { return ""; }
        }
    }
}
