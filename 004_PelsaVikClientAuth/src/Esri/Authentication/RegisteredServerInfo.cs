/*
 * Links a server URL to the portal that owns it, plus OAuth client details.
 */
namespace PelsaVik.Client.Auth.Esri.Authentication
{
    internal class RegisteredServerInfo
    {
        public string ServerUri { get; set; }

        public string OwningSystemUri { get; set; }

        public OAuthClientInfo OAuthClientInfo { get; set; }
    }
}
