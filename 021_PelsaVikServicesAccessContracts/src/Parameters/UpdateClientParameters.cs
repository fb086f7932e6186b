/*
 * Describes the JSON body of a client update. Each property maps to a snake_case key, and
 * DefaultValueHandling.Ignore drops any member still at its type default, so only the fields a
 * caller assigns are written. Strings, collections and nested objects are left out while null.
 * Each bool flag is split into a serialized private bool? field and a public bool wrapper marked
 * JsonIgnore, so setting false writes false instead of being dropped as a default.
 */
using PelsaVik.Services.Access.Contracts.Resources;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PelsaVik.Services.Access.Contracts.Parameters
{
    // https://auth0.com/docs/api/management/v2#!/Clients/patch_clients_by_id
    public class UpdateClientParameters
    {
        /// <summary>
        /// Ignore compares against the type default, which for a string is null, so leaving Name
        /// unassigned omits the key, while any assigned string, even an empty one, is written.
        /// </summary>
        [JsonProperty("name", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("description", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("logo_uri", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LogoUri { get; set; }

        /// <summary>
        /// For collections only null is skipped. An empty sequence is not the default and is
        /// written as [], so assigning an empty list sends an empty array rather than leaving the
        /// field out.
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
        /// The value is held in a nullable field, so it is written only once it has been set, and
        /// a false that was set is sent as false.
        /// </summary>
        [JsonProperty("oidc_conformant", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private bool? _oidcConformant;

        /// <summary>
        /// Only the backing field is serialized. This wrapper reads an unset value as false, so
        /// reading it cannot tell an explicit false from an unassigned flag. Writing it, even with
        /// false, makes the field non-null and puts oidc_conformant into the output.
        /// </summary>
        [JsonIgnore]
        public bool OidcConformant { get { return _oidcConformant ?? false; } set { _oidcConformant = value; } }

        /// <summary>
        /// Nested objects follow the same rule: omitted while null, otherwise serialized as an
        /// object under their key.
        /// </summary>
        [JsonProperty("jwt_configuration", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public JwtConfiguration JwtConfiguration { get; set; }

        [JsonProperty("encryption_key", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public EncryptionKey EncryptionKey { get; set; }

        /// <summary>
        /// Same rule as the other bools: leaving this unset omits the field, while a false that was
        /// set is sent as false.
        /// </summary>
        [JsonProperty("sso", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private bool? _sso;

        [JsonIgnore]
        public bool Sso { get { return _sso ?? false; } set { _sso = value; } }

        /// <summary>
        /// Newtonsoft picks up this private field through its JsonProperty attribute. The public
        /// CrossOriginAuth below carries JsonIgnore, so the value appears only under
        /// cross_origin_auth.
        /// </summary>
        [JsonProperty("cross_origin_auth", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private bool? _crossOriginAuth;

        [JsonIgnore]
        public bool CrossOriginAuth { get { return _crossOriginAuth ?? false; } set { _crossOriginAuth = value; } }

        [JsonProperty("cross_origin_loc", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CrossOriginLoc { get; set; }

        /// <summary>
        /// The class does not tie this flag to sso. Each is sent only if assigned, so a caller can
        /// set both.
        /// </summary>
        [JsonProperty("sso_disabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private bool? _ssoDisabled;

        [JsonIgnore]
        public bool SsoDisabled { get { return _ssoDisabled ?? false; } set { _ssoDisabled = value; } }

        /// <summary>
        /// Setting CustomLoginPageOn does not touch CustomLoginPage or its preview, and each of
        /// those is sent only when assigned.
        /// </summary>
        [JsonProperty("custom_login_page_on", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private bool? _customLoginPageOn;

        [JsonIgnore]
        public bool CustomLoginPageOn { get { return _customLoginPageOn ?? false; } set { _customLoginPageOn = value; } }

        [JsonProperty("custom_login_page", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CustomLoginPage { get; set; }

        [JsonProperty("custom_login_page_preview", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CustomLoginPagePreview { get; set; }

        [JsonProperty("form_template", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string FormTemplate { get; set; }

        [JsonProperty("is_heroku_app", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private bool? _isHerokuApp;

        [JsonIgnore]
        public bool IsHerokuApp { get { return _isHerokuApp ?? false; } set { _isHerokuApp = value; } }

        /// <summary>
        /// Like the other nested objects, a null MobileConfig leaves mobile_config out of the body.
        /// </summary>
        [JsonProperty("mobile_config", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public MobileConfig MobileConfig { get; set; }
    }
}
