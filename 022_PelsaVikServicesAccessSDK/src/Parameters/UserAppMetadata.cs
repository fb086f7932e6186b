/*
 * Metadata object nested under app_metadata in the create-user and update-user bodies. The setters
 * trim the tenant id and each entry of the three string arrays. Null values are omitted from the
 * JSON output.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Parameters
{
    public class UserAppMetadata
    {
        private string _tenantId;
        private string[] _groups;
        private string[] _idpGroups;
        private string[] _roles;

        [JsonProperty("tenantId", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TenantId
        {
            get { return _tenantId; }
            // The null-conditional call lets null pass through unchanged.
            set { _tenantId = value?.Trim(); }
        }

        [JsonProperty("groups", DefaultValueHandling = DefaultValueHandling.Ignore)]
        [Required]
        public string[] Groups
        {
            get { return _groups; }
            // The array setters call Select on the value directly, so assigning null, or an array
            // holding a null, throws. An array that is never set stays null and is dropped from
            // the output.
            set { _groups = value.Select(p => p.Trim()).ToArray(); }
        }

        [JsonProperty("idpGroups", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] IdpGroups
        {
            get { return _idpGroups; }
            set { _idpGroups = value.Select(p => p.Trim()).ToArray(); }
        }

        [JsonProperty("roles", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string[] Roles
        {
            get { return _roles; }
            set { _roles = value.Select(p => p.Trim()).ToArray(); }
        }

        [JsonProperty("alias", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Alias { get; set; }
    }
}
