/*
 * Request body for creating an invitation, serialized by Newtonsoft.Json under camelCase names.
 * The setters trim the email, the tenant id and each group name. Email, Groups and RedirectUri are
 * marked Required for data-annotation validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Newtonsoft.Json;

namespace PelsaVik.Services.Access.SDK.Parameters
{
    public class CreateInvitationParameters
    {
        private string _email;
        private string[] _groups;
        private string _tenantId;

        [JsonProperty("email")]
        [Required]
        public string Email
        {
            get { return _email; }
            set { _email = value?.Trim(); }
        }

        [JsonProperty("groups")]
        [Required]
        public string[] Groups
        {
            get { return _groups; }
            // Unlike the email and tenant setters, this one has no null check, so a null array, or
            // a null element inside it, throws.
            set { _groups = value.Select(p => p.Trim()).ToArray(); }
        }

        [JsonProperty("tenantId")]
        public string TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value?.Trim(); }
        }

        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        [JsonProperty("redirectUri")]
        [Required]
        public Uri RedirectUri { get; set; }
    }
}
