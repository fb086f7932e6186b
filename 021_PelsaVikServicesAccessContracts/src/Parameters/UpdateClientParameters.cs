using PelsaVik.Services.Access.Contracts.Resources;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    // https://auth0.com/docs/api/management/v2#!/Clients/patch_clients_by_id
    public class UpdateClientParameters
    {
        /// <summary>
        /// Every member uses DefaultValueHandling.Ignore, so null strings, null lists and null
        /// objects are left out of the JSON and the matching values on the provider stay as they
        /// are.
        /// </summary>
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("description", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("logo_uri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LogoUri { get; set; }

        /// <summary>
        /// An empty list is not its type's default and is still serialized; only null is skipped.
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
        /// This bool is not nullable, so false equals its default and is never written; only true
        /// is sent.
        /// </summary>
        [JsonProperty("oidc_conformant", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool OidcConformant { get; set; }

        /// <summary>
        /// A null value skips the whole nested object, while a non-null one is serialized with its
        /// own members.
        /// </summary>
        [JsonProperty("jwt_configuration", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JwtConfiguration JwtConfiguration { get; set; }

        [JsonProperty("encryption_key", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public EncryptionKey EncryptionKey { get; set; }

        /// <summary>
        /// Same rule as the other plain bools: leaving this false omits the field rather than
        /// sending false.
        /// </summary>
        [JsonProperty("sso", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Sso { get; set; }

        [JsonProperty("cross_origin_auth", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool CrossOriginAuth { get; set; }

        [JsonProperty("cross_origin_loc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CrossOriginLoc { get; set; }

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
    }
}
