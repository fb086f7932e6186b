/*
 * Request body for creating a user, serialized under snake_case JSON names, with the user's
 * metadata nested under app_metadata.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Parameters
{
    public class CreateUserParameters
    {
        private string _email;

        [JsonProperty("email")]
        [Required]
        public string Email
        {
            get { return _email; }
            // Trim runs without a null check, so assigning null throws a NullReferenceException.
            set { _email = value.Trim(); }
        }

        [JsonProperty("password")]
        [Required]
        public string Password { get; set; }

        [JsonProperty("app_metadata")]
        [Required]
        public UserAppMetadata AppMetadata { get; set; }

        [JsonProperty("connection")]
        public string Connection { get; set; } = "Username-Password-Authentication";

        /// <summary>
        /// Defaults to true, so the email is sent as verified unless a caller sets false.
        /// </summary>
        [JsonProperty("email_verified")]
        public bool EmailVerified { get; set; } = true;
    }
}
