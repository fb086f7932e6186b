/*
 * Event payload for a changed tenant, with camelCase keys for its id, a workflow session id and
 * two tenant snapshots.
 */
namespace PelsaVik.Services.Tenancy.Contracts.Messages
{
    using Newtonsoft.Json;
    using PelsaVik.Services.Tenancy.Contracts.Resources;
    using PelsaVik.Services.Common.Messaging;

    public class TenantChanged : IEvent
    {
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("workflowSessionId")]
        public string WorkflowSessionId { get; set; }

        /// <summary>
        /// Both snapshots share one type, so consumers can compare them field by field.
        /// </summary>
        [JsonProperty("oldTenantInfo")]
        public TenantInfoResource OldTenantInfo { get; set; }

        [JsonProperty("newTenantInfo")]
        public TenantInfoResource NewTenantInfo { get; set; }
    }
}
