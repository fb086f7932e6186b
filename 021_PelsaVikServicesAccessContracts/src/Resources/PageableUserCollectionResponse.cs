/*
 * One page of users from a paged query, with start offset, page limit, returned length, total
 * count and the users themselves. All the counters are ints. The page is not an addressable item,
 * so LinkId returns a constant instead of a field.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    public class PageableUserCollectionResponse : HypermediaResource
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
            get { return ""; }
        }
    }
}
