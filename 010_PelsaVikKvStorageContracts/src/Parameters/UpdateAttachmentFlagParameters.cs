/*
 * Request body carrying the single hasAttachment flag to set.
 */
namespace PelsaVik.KvStorage.Contracts.Parameters
{
    using Newtonsoft.Json;

    public class UpdateAttachmentFlagParameters
    {
        [JsonProperty("hasAttachment")]
        public bool HasAttachment { get; set; }
    }
}
