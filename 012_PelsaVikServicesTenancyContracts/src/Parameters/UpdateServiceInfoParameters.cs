/*
 * Request body carrying only a service list, which is omitted from serialized output when null.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Parameters
{
    using Common.ResourceObjects;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class UpdateServiceInfoParameters
    {
        [JsonProperty("services", NullValueHandling = NullValueHandling.Ignore)]
        public IEnumerable<ServiceResource> Services { get; set; }
    }
}
