/*
 * Holds one setting, the redline service URI, under "redlineServiceUri".
 */
using System;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class RedlineTypeServiceSettings
    {
        [JsonProperty("redlineServiceUri")]
        public Uri RedlineServiceUri { get; set; }
    }
}
