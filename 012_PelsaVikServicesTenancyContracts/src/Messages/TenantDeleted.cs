/*
 * Event payload for a deleted tenant: only its id and a workflow session id, with no tenant
 * snapshot.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Messages
{
    using Newtonsoft.Json;
    using PelsaVik.Services.Common.Messaging;

    public class TenantDeleted : IEvent
    {
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("workflowSessionId")]
        public string WorkflowSessionId { get; set; }
    }
}
