/*
 * Request body for creating a user. Unless the caller overrides them, it supplies a default
 * connection name and marks the email as verified.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateUserParameters
    {
        private string _email;

        [Required]
        [EmailAddress]
        [JsonProperty("email")]
        public string Email
        {
            get => _email;
            set => _email = value?.Trim(); // Remove any leading or trailing whitespace.
        }

        [Required]
        [JsonProperty("password")]
        public string Password { get; set; }

        [Required]
        [JsonProperty("app_metadata")]
        public UserAppMetadata AppMetadata { get; set; }

        [JsonProperty("connection")]
        public string Connection { get; set; } = "Username-Password-Authentication";

        [JsonProperty("email_verified")]
        public bool EmailVerified { get; set; } = true;
    }
}
