/*
 * One layer's content inside an embedded replica: its ID, read as a long, with its features and
 * attachments.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects.Replication
{
    using Newtonsoft.Json;

    public class EmbeddedReplicaLayer
    {
        [JsonProperty("id")]
        public long LayerId { get; set; }

        [JsonProperty("features")]
        public Feature[] Features { get; set; }

        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }
    }
}
