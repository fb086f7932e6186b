namespace PelsaVik.KvStorage.Contracts.Messages
{
    using Newtonsoft.Json;
    using PelsaVik.Services.Common.Messaging;

    /// <summary>
    /// Signals that the KeyValueResource referenced by the given key has been deleted in the KVStorage service.
    /// </summary>
    public class KeyDeleted : IEvent
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        /// <summary>
        /// Carried alongside the key so consumers can tell which tenant's key was removed.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Always null; these events carry no workflow session.
        /// </summary>
        public string WorkflowSessionId => null;
    }
}
