/*
 * Request body for creating a redline: its type, an optional feature service URI, and any further
 * properties.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelsaVik.Redlining.Contracts.Parameters
{
    public class CreateRedlineParameters
    {
        [JsonProperty("redlineTypeId")]
        public Guid RedlineTypeId { get; set; }

        [JsonProperty("featureServiceUri", NullValueHandling = NullValueHandling.Ignore)]
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Collects every JSON property not named above, and writes them back as top-level
        /// properties.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> CustomAttributes { get; set; }
    }
}
