/*
 * Redline as returned by the service: its id, creator, creation time, redline type, and optional
 * feature service URI. Properties beyond those named travel as top-level JSON members through the
 * extension data dictionary. LinkId is the Guid's string form.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class RedlineResource : HypermediaResource
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// Uses the serializer's default date handling; no UtcDateTimeConverter is applied here.
        /// </summary>
        [JsonProperty("createdOn")]
        public DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("redlineTypeId")]
        public Guid RedlineTypeId { get; set; }

        [JsonProperty("featureServiceUri", NullValueHandling = NullValueHandling.Ignore)]
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Receives every unmatched JSON property on reading and writes each one back at the top
        /// level.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> CustomAttributes { get; set; }

        public override string LinkId
        {
            get
            {
                return Id.ToString();
            }
        }
    }
}
