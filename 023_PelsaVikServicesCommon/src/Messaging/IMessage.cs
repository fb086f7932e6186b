using System;
using Newtonsoft.Json;

namespace PelsaVik.Services.Common.Messaging
{
    /// <summary>
    /// All events implement this interface
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// This property provides a unique Guid associating all recreating operations.
        ///
        /// For example a user may recreate 1500 tickets at once.  Each ticket will have a unique id, but they will all share this guid.
        /// </summary>
        [JsonProperty("workflowSessionId")]
        string WorkflowSessionId { get; }
    }
}
