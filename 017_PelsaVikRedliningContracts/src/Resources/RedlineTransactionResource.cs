/*
 * One set of feature edits recorded against a redline, with its creator, creation time and target
 * feature service. LinkId nests the transaction under its redline.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Services.Common.ResourceObjects;

namespace PelsaVik.Redlining.Contracts.Resources
{
    public class RedlineTransactionResource : HypermediaResource
    {
        /// <summary>
        /// Forms a path such as "{redlineId}/transactions/{id}" from the two Guids.
        /// </summary>
        public override string LinkId => $"{RedlineId}/transactions/{Id}";

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("createdOn")]
        public DateTimeOffset CreatedOn { get; set; }

        [JsonProperty("redlineId")]
        public Guid RedlineId { get; set; }

        [JsonProperty("featureServiceUri", NullValueHandling = NullValueHandling.Ignore)]
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Left out of output when null. When present, each element is read through
        /// FeatureEditResourceConverter.
        /// </summary>
        [JsonProperty("edits", NullValueHandling = NullValueHandling.Ignore)]
        public IList<FeatureEditResource> Edits { get; set; }
    }
}
