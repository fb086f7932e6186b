/*
 * Json.NET shapes for an application client and its nested settings: refresh token rules, JWT
 * settings, encryption key and mobile app data, plus a paged list of clients. Most keys are
 * camelCase, but the refresh token settings use snake_case keys, and each key is taken exactly as
 * written in its attribute. Several sub-objects set defaults in their initializers, and these
 * survive deserialization when the JSON omits the key. Free-form sections such as signing keys,
 * add-ons, client metadata and JWT scopes are kept as raw JObject or JArray, so their contents are
 * not checked against a fixed shape.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelsaVik.Services.Common.ResourceObjects;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace PelsaVik.Services.Access.Contracts.Resources
{
    /// <summary>
    /// Leeway is a plain int, so it is always present and reads as 0 when missing from the payload.
    /// </summary>
    public class RefreshTokenConfig
    {
        [JsonProperty("leeway")]
        public int Leeway { get; set; }

        /// <summary>
        /// Null is left out of the JSON written, so an unset lifetime sends no "token_lifetime" key
        /// at all.
        /// </summary>
        [JsonProperty("token_lifetime", NullValueHandling = NullValueHandling.Ignore)]
        public int? TokenLifetime { get; set; }

        /// <summary>
        /// Both string defaults apply to new instances and to payloads that omit the key. An
        /// explicit JSON null still overwrites them with null.
        /// </summary>
        [JsonProperty("rotation_type")]
        public string RotationType { get; set; } = "non-rotating";

        [JsonProperty("expiration_type")]
        public string ExpirationType { get; set; } = "non-expiring";
    }

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Global")]
    public class JwtConfiguration
    {
        /// <summary>
        /// Defaults to 36000 seconds (36000 / 3600 = 10 hours), with empty scopes and "RS256" when
        /// not supplied.
        /// </summary>
        [JsonProperty("lifetime_in_seconds")]
        public int LifetimeInSeconds { get; set; } = 36000;
        /// <summary>
        /// Starts as an empty JObject rather than null, so callers can add scope entries without a
        /// null check.
        /// </summary>
        [JsonProperty("scopes")]
        public JObject Scopes { get; set; } = new JObject();
        [JsonProperty("alg")]
        public string Alg { get; set; } = "RS256";
    }

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Global")]
    public class EncryptionKey
    {
        [JsonProperty("pub")]
        public string Pub { get; set; }
        [JsonProperty("cert")]
        public string Cert { get; set; }
        [JsonProperty("subject")]
        public string Subject { get; set; }
    }

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Global")]
    public class AndroidConfig
    {
        [JsonProperty("appPackageName")]
        public string AppPackageName { get; set; }

        [JsonProperty("sha256CertFingerprints")]
        public IEnumerable<string> Sha256CertFingerprints { get; set; }
    }

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Global")]
    public class IosConfig
    {
        [JsonProperty("teamId")]
        public string TeamId { get; set; }

        [JsonProperty("appBundleIdentifier")]
        public string AppBundleIdentifier { get; set; }
    }

    [SuppressMessage("ReSharper", "ClassCanBeSealed.Global")]
    public class MobileConfig
    {
        [JsonProperty("android")]
        public AndroidConfig Android { get; set; }

        [JsonProperty("ios")]
        public IosConfig Ios { get; set; }
    }
    
    /// <summary>
    /// LinkId returns ClientId, so the client id, not the display Name, is the link key. Name is
    /// used only for the debugger display.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class ClientResource : HypermediaResource
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("tenant")]
        public string Tenant { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("callbacks")]
        public IEnumerable<string> Callbacks { get; set; }

        /// <summary>
        /// The nullable bools on this type let null stand for "not given", kept apart from an
        /// explicit false.
        /// </summary>
        [JsonProperty("global")]
        public bool? Global { get; set; }

        [JsonProperty("allowedClients")]
        public IEnumerable<string> AllowedClients { get; set; }

        [JsonProperty("sso")]
        public bool? Sso { get; set; }

        [JsonProperty("allowedLogoutUrls")]
        public IEnumerable<string> AllowedLogoutUrls { get; set; }

        [JsonProperty("isFirstParty")]
        public bool? IsFirstParty { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("oidcConformant")]
        public bool? OidcConformant { get; set; }

        /// <summary>
        /// Signing keys, add-ons and client metadata are kept as raw JSON tokens and passed through
        /// without typed validation.
        /// </summary>
        [JsonProperty("signingKeys")]
        public JArray SigningKeys { get; set; }

        [JsonProperty("allowedOrigins")]
        public IEnumerable<string> AllowedOrigins { get; set; }

        [JsonProperty("callbackUrlTemplate")]
        public bool? CallbackUrlTemplate { get; set; }

        [JsonProperty("configRoute")]
        public string ConfigRoute { get; set; }

        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        [JsonProperty("jwtConfiguration")]
        public JwtConfiguration JwtConfiguration { get; set; }

        [JsonProperty("tokenEndpointAuthMethod")]
        public string TokenEndpointAuthMethod { get; set; }

        [JsonProperty("grantTypes")]
        public IEnumerable<string> GrantTypes { get; set; }

        [JsonProperty("customLoginPageOn")]
        public bool? CustomLoginPageOn { get; set; }

        [JsonProperty("encryptionKey")]
        public EncryptionKey EncryptionKey { get; set; }

        [JsonProperty("ssoDisabled")]
        public bool? SsoDisabled { get; set; }

        [JsonProperty("crossOriginAuth")]
        public bool? CrossOriginAuth { get; set; }

        [JsonProperty("crossOriginLoc")]
        public string CrossOriginLoc { get; set; }

        [JsonProperty("appType")]
        public string AppType { get; set; }

        [JsonProperty("formTemplate")]
        public string FormTemplate { get; set; }

        [JsonProperty("addons")]
        public JObject AddOns { get; set; }

        [JsonProperty("logoUri")]
        public string LogoUri { get; set; }

        [JsonProperty("clientMetadata")]
        public JObject ClientMetadata { get; set; }

        [JsonProperty("mobile")]
        public MobileConfig Mobile { get; set; }

        /// <summary>
        /// Uses the snake_case key "refresh_token", unlike the camelCase keys around it.
        /// </summary>
        [JsonProperty("refresh_token")]
        public RefreshTokenConfig RefreshToken { get; set; }

        public override string LinkId
        {
            get { return ClientId; }
        }
    }

    /// <summary>
    /// One page of clients. Unlike PageableUserCollectionResponse, Start is a string here and the
    /// type does not derive from HypermediaResource.
    /// </summary>
    public class PageableClientCollectionResponse
    {
        [JsonProperty("start")]
        public string Start { get; set; }
        [JsonProperty("limit")]
        public int Limit { get; set; }
        [JsonProperty("length")]
        public int Length { get; set; }
        [JsonProperty("values")]
        public IEnumerable<ClientResource> Values { get; set; }
        [JsonProperty("total")]
        public int Total { get; set; }
    }
}
