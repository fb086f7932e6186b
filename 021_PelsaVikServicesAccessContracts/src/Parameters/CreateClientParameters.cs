/*
 * Request body for creating a client, serialized by Newtonsoft.Json with snake_case names. Only
 * Name is required. Every other member carries DefaultValueHandling.Ignore, so any member still at
 * its type's default is left out of the JSON and the service receives no value for it. For
 * reference-typed members that default is null, so unset strings, lists and nested objects drop
 * out of the body.
 */
using Newtonsoft.Json;
using PelsaVik.Services.Access.Contracts.Resources;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    public class CreateClientParameters
    {
        [Required]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Validation fails once the text exceeds 140 characters. A null description passes, and
        /// because of the ignore setting it is not sent.
        /// </summary>
        [MaxLength(140)]
        [JsonProperty("description", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("logo_uri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LogoUri { get; set; }

        /// <summary>
        /// An empty sequence is not equal to the null default, so it is still written as []; only
        /// null is dropped.
        /// </summary>
        [JsonProperty("callbacks", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<string> Callbacks { get; set; }

        [JsonProperty("allowed_origins", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<string> AllowedOrigins { get; set; }

        [JsonProperty("client_aliases", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<string> ClientAliases { get; set; }

        [JsonProperty("allowed_clients", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<string> AllowedClients { get; set; }

        [JsonProperty("allowed_logout_urls", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<string> AllowedLogoutUrls { get; set; }

        [JsonProperty("grant_types", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public IEnumerable<string> GrantTypes { get; set; }

        [JsonProperty("token_endpoint_auth_method", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string TokenEndpointAuthMethod { get; set; }

        [JsonProperty("app_type", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string AppType { get; set; }

        /// <summary>
        /// Because this is a plain bool, false equals the default and is never serialized; only
        /// true reaches the JSON. The same holds for every other bool member in this class.
        /// </summary>
        [JsonProperty("oidc_conformant", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool OidcConformant { get; set; }

        /// <summary>
        /// The nested object is sent whole when set and dropped entirely when null.
        /// </summary>
        [JsonProperty("jwt_configuration", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JwtConfiguration JwtConfiguration { get; set; }

        [JsonProperty("encryption_key", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public EncryptionKey EncryptionKey { get; set; }

        [JsonProperty("sso", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Sso { get; set; }

        [JsonProperty("cross_origin_auth", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool CrossOriginAuth { get; set; }

        [JsonProperty("cross_origin_loc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CrossOriginLoc { get; set; }

        /// <summary>
        /// SsoDisabled and Sso are separate flags, and when both are false neither appears in the
        /// body.
        /// </summary>
        [JsonProperty("sso_disabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool SsoDisabled { get; set; }

        [JsonProperty("custom_login_page_on", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool CustomLoginPageOn { get; set; }

        [JsonProperty("custom_login_page", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CustomLoginPage { get; set; }

        [JsonProperty("custom_login_page_preview", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CustomLoginPagePreview { get; set; }

        [JsonProperty("form_template", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FormTemplate { get; set; }

        [JsonProperty("is_heroku_app", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsHerokuApp { get; set; }

        [JsonProperty("mobile_config", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MobileConfig MobileConfig { get; set; }

        [JsonProperty("is_first_party", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsFirstParty { get; set; }

        /// <summary>
        /// Refresh token settings travel as a nested object under refresh_token and are omitted
        /// when null.
        /// </summary>
        [JsonProperty("refresh_token", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public RefreshTokenConfig RefreshToken { get; set; }
    }
}
