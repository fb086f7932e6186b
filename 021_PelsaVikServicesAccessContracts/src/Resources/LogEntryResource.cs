using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    /// <summary>
    /// One sign-in service log entry, as listed by the auth0logs endpoint.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Type}")]
    public class LogEntryResource
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
