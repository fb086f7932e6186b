/*
 * Request body for updating an API key's name and roles, with no validation attributes and no
 * time-to-live.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class UpdateApiKeyParameters
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("roles")]
        public string[] Roles { get; set; }
    }
}
