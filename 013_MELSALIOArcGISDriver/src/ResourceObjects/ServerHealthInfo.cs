/*
 * Three response shapes: ServerInfo with version, SOAP and owning-system URLs and a nested
 * AuthInfo; AuthInfo with token settings; and ServerHealthInfo with a single success flag.
 */
namespace MELSALIO.ArcGIS.Driver.ResourceObjects
{
    using Newtonsoft.Json;

    public class ServerInfo
    {
        [JsonProperty("currentVersion")]
        public double CurrentVersion { get; set; }

        [JsonProperty("fullVersion")]
        public string FullVersion { get; set; }

        [JsonProperty("soapUrl")]
        public string SoapUrl { get; set; }

        [JsonProperty("secureSoapUrl")]
        public string SecureSoapUrl { get; set; }

        [JsonProperty("owningSystemUrl")]
        public string OwningSystemUrl { get; set; }

        /// <summary>
        /// Null when the response has no authInfo object.
        /// </summary>
        [JsonProperty("authInfo")]
        public AuthInfo AuthInfo { get; set; }
    }

    public class AuthInfo
    {
        [JsonProperty("isTokenBasedSecurity")]
        public bool IsTokenBasedSecurity { get; set; }

        [JsonProperty("tokenServicesUrl")]
        public string TokenServicesUrl { get; set; }

        /// <summary>
        /// Kept as the raw long from the response; no unit conversion happens here.
        /// </summary>
        [JsonProperty("shortLivedTokenValidity")]
        public long ShortLivedTokenValidity { get; set; }
    }

    public class ServerHealthInfo
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
    }
}
