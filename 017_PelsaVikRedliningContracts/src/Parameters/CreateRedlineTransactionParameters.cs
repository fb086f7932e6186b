/*
 * Request body that applies a list of feature edits against a feature service.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelsaVik.Redlining.Contracts.Resources;

namespace PelsaVik.Redlining.Contracts.Parameters
{
    public class CreateRedlineTransactionParameters
    {
        /// <summary>
        /// Deserialization fails when featureServiceUri is absent.
        /// </summary>
        [JsonProperty("featureServiceUri", Required = Required.Always)]
        public Uri FeatureServiceUri { get; set; }

        /// <summary>
        /// Each element is read through FeatureEditResourceConverter.
        /// </summary>
        [JsonProperty("edits")]
        public IList<FeatureEditResource> Edits { get; set; }
    }
}
