namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// One group per parent record; GlobalId is nullable so an absent value stays null instead of
    /// becoming an empty Guid.
    /// </summary>
    public class RelatedRecordGroup
    {
        /// <summary>
        ///     Gets the parent object ID.
        /// </summary>
        [JsonProperty("objectId")]
        public int ObjectId { get; set; }

        /// <summary>
        ///     Gets the parent global ID when query object is specified using a global ID.
        /// </summary>
        [JsonProperty("globalId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? GlobalId { get; set; }

        /// <summary>
        ///     Gets the collection of features matching the query.
        /// </summary>
        [JsonProperty("relatedRecords")]
        public Feature[] RelatedRecords { get; set; }
    }
}
