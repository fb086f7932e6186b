using Newtonsoft.Json;

namespace PelsaVik.Client.Auth.Esri.ResourceObjects
{
    /// <summary>
    /// Subset of the server's info response used to find the owning portal and token service.
    /// </summary>
    internal class ServerInfo
    {
        [JsonProperty("currentVersion")]
        public double CurrentVersion { get; set; }

        [JsonProperty("fullVersion")]
        public string FullVersion { get; set; }

        /// <summary>
        /// The URL your  server's SOAP endpoint.
        /// </summary>
        [JsonProperty("soapUrl")]
        public string SoapUrl { get; set; }

        /// <summary>
        /// The secure URL your server's SOAP endpoint.
        /// </summary>
        [JsonProperty("secureSoapUrl")]
        public string SecureSoapUrl { get; set; }

        /// <summary>
        /// For a federated or registered server, the URL of the organization or portal to which the server is federated or registered. The server exposes this property only if the server is registered as part of your portal. Added with version 10.3.
        /// </summary>
        [JsonProperty("owningSystemUrl")]
        public string OwningSystemUrl { get; set; }

        [JsonProperty("authInfo")]
        public AuthInfo AuthInfo { get; set; }

        public ServerInfo()
        {

        }
    }

    /// <summary>
    /// Token settings published in the server's info response.
    /// </summary>
    public class AuthInfo
    {
        /// <summary>
        /// The isTokenBasedSecurity property can be a value of true or false. If true, the REST resources that need a user to be logged in can be accessed by getting a token from a token service. The token returned by the token services can be used in the token parameter on each page.
        /// </summary>
        [JsonProperty("isTokenBasedSecurity")]
        public bool IsTokenBasedSecurity { get; set; }

        /// <summary>
        /// The tokenServicesUrl property provides the URL for the token service, only when the service has security enabled. This URL communicates with secure services using HTTPS protcol.
        /// </summary>
        [JsonProperty("tokenServicesUrl")]
        public string TokenServicesUrl { get; set; }

        /// <summary>
        /// shortLivedTokenValidity provides the time in minutes for each short lived token generated using generateToken service. Added at 10.3.
        /// </summary>
        [JsonProperty("shortLivedTokenValidity")]
        public long ShortLivedTokenValidity { get; set; }
    }
}
