using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// Parameters to create an invitation.
    /// </summary>
    public class CreateInvitationParameters
    {
        /// <summary>
        /// Backing fields let the setters normalize input as it comes in.
        /// </summary>
        private string _email;
        private string[] _groups;
        private string _tenantId;

        /// <summary>
        /// Email address of the end user that you are sending the invitation.
        /// </summary>
        [Required]
        [JsonProperty("email")]
        public string Email
        {
            get => _email;
            set => _email = value?.Trim(); // Remove any leading or trailing whitespace.
        }

        /// <summary>
        /// Groups to which an Application should send this user upon signing up or logging in.
        /// </summary>
        [Required]
        [JsonProperty("groups")]
        public string[] Groups
        {
            get => _groups;
            // Trims each entry but keeps null entries and duplicates; a null array stays null.
            set => _groups = value?.Select(p => p?.Trim()).ToArray();
        }

        /// <summary>
        /// Unique identifier for a tenant. 
        /// This is the value that appears in the 'tid' claim of an access token.
        /// </summary>
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get => _tenantId;
            set => _tenantId = value?.Trim(); // Remove any leading or trailing whitespace.
        }

        /// <summary>
        /// Not trimmed, unlike the other string fields.
        /// </summary>
        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        /// <summary>
        /// URL to which end user will be redirected after registering authentication.
        /// </summary>
        [Required]
        [JsonProperty("redirectUri")]
        public Uri RedirectUri { get; set; }
    }
}
