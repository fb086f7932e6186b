/*
 * Metadata for an uploaded item: its ID, name, description, upload date and a committed flag.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using System;
    using Converters;
    using Newtonsoft.Json;

    public class UploadItem
    {
        [JsonProperty("itemID")]
        public string ItemId { get; set; }

        [JsonProperty("itemName")]
        public string ItemName { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// UnixTimestampMillisConverter turns the numeric date into a DateTimeOffset, the same
        /// converter used for token expiry.
        /// </summary>
        [JsonProperty("date")]
        [JsonConverter(typeof(UnixTimestampMillisConverter))]
        public DateTimeOffset Date { get; set; }

        [JsonProperty("committed")]
        public bool Committed { get; set; }
    }
}
