using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    /// <summary>
    /// The parameters required for the UpdateUserCommand to function.
    /// </summary>
    public class UpdateUserParameters
    {
        /// <summary>
        /// Email keeps the trimmed value, so the EmailAddress check and the JSON both see it
        /// without surrounding whitespace.
        /// </summary>
        private string _email;

        /// <summary>
        /// The email address of the user.
        /// </summary>
        [JsonProperty("email", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [EmailAddress]
        public string Email 
        {
            get => _email;
            // A null input stays null, which DefaultValueHandling.Ignore then leaves out of the
            // JSON.
            set => _email = value?.Trim();
        }

        /// <summary>
        /// The user's password.
        /// </summary>
        [JsonProperty("password", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Password { get; set; }

        /// <summary>
        /// Data related to the user that does not affect the application's core functionality. 
        /// This data can only be edited from the back-end using a client with the proper scopes/permissions, 
        /// it can NOT be edited by the user. 
        /// The value must be a JSON object with fewer than 10 properties.
        /// </summary>
        [JsonProperty("app_metadata", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public UserAppMetadata AppMetadata { get; set; }
    }

    /// <summary>
    /// Part of the user object containing meta data about the user.
    /// </summary>
    public class UserAppMetadata
    {
        /// <summary>
        /// Each backing field holds the trimmed form of what was set, so the getters return the
        /// trimmed values.
        /// </summary>
        private string _tenantId;
        private string[] _idpGroups;
        private string[] _groups;
        private string[] _roles;
        private string[] _tenantIds;


        /// <summary>
        /// The id of the tenant that the user belongs to.
        /// </summary>
        [JsonProperty("tenantId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenantId
        {
            get => _tenantId;
            // Only leading and trailing whitespace is removed; a value that is only whitespace
            // becomes an empty string, which is still sent.
            set => _tenantId = value?.Trim();
        }

        /// <summary>
        /// The groups the user belongs to.
        /// </summary>
        [JsonProperty("groups", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [Required]
        public string[] Groups
        {
            get => _groups;
            // The setter builds a new array of trimmed entries, for example [" a ", null] becomes
            // ["a", null]; null entries are kept, and a null array stays null.
            set => _groups = value?.Select(p => p?.Trim()).ToArray();
        }

        /// <summary>
        /// The identity provider authentication groups the user belongs to.
        /// </summary>
        [JsonProperty("idpGroups", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] IdpGroups
        {
            get => _idpGroups;
            // Later changes to the array that was passed in do not show up here, because a new
            // array is stored.
            set => _idpGroups = value?.Select(p => p?.Trim()).ToArray();
        }

        /// <summary>
        /// The roles the user is part of.
        /// </summary>
        [JsonProperty("roles", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] Roles
        {
            get => _roles;
            set => _roles = value?.Select(p => p?.Trim()).ToArray();
        }

        /// <summary>
        /// The ids of all the tenants the user is part of.
        /// </summary>
        [JsonProperty("tenantIds", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] TenantIds
        {
            get => _tenantIds;
            set => _tenantIds = value?.Select(p => p?.Trim()).ToArray();
        }

        /// <summary>
        /// The most recent user alias to be linked to this profile. 
        /// </summary>
        [JsonProperty("alias", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Alias { get; set; }

        /// <summary>
        /// The last time the tokens were refreshed.
        /// </summary>
        [JsonProperty("last_login", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public System.DateTimeOffset LastTokenRefresh { get; set; }
    }
}
