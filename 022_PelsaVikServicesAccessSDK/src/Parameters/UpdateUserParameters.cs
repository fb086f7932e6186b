/*
 * Request body for updating a user. Every property uses DefaultValueHandling.Ignore, so null
 * fields are left out of the JSON and only the values a caller set are sent.
 */
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Parameters
{
    public class UpdateUserParameters
    {
        private string _email;

        [JsonProperty("email", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Email
        {
            get { return _email; }
            // Trim runs without a null check, so assigning null throws.
            set { _email = value.Trim(); }
        }

        [JsonProperty("password", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Password { get; set; }

        [JsonProperty("app_metadata", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public UserAppMetadata AppMetadata { get; set; }
    }
}
