/*
 * JSON holder for scope strings under "scopes", returned by both role mappers.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.ResourceObjects
{
    public class ScopeResource
    {
        [JsonProperty("scopes")]
        public IEnumerable<string> Scopes { get; set; }
    }
}
