/*
 * Gets ArcGIS tokens for a portal user and keeps them in an ArcGisTokenCache. GetCachedToken only
 * reads the cache, while AuthenticateAsync gives GenerateTokenAsync to the cache's FetchAsync as
 * the way to make a token. GenerateTokenAsync asks the server for its information anonymously. It
 * then posts the user name and password, also anonymously, to the token service that information
 * names.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using MELSALIO.ArcGIS.Driver.ResourceObjects;

namespace MELSALIO.ArcGIS.Driver.Authentication
{
    /// <summary>
    /// Gets tokens with a portal user name and password from the token service the server names in
    /// its information, and keeps one per ArcGIS site.
    /// </summary>
    public class PortalCredentialAuthenticator : IArcGisAuthenticator
    {
        private readonly ArcGisTokenCache _tokens = new ArcGisTokenCache();
        private readonly ArcGisClient _arcgis;
        private readonly NetworkCredential _credential;

        public PortalCredentialAuthenticator(ArcGisClient arcgis, NetworkCredential credential)
        {
            _arcgis = arcgis ?? throw new ArgumentNullException(nameof(arcgis));
            _credential = credential ?? throw new ArgumentNullException(nameof(credential));
        }

        public async Task<string> GetCachedToken(Uri url)
        {
            return (await _tokens.GetAsync(url).ConfigureAwait(false))?.Token;
        }

        public async Task<string> AuthenticateAsync(Uri uri)
        {
            return (await _tokens.FetchAsync(uri, GenerateTokenAsync).ConfigureAwait(false))?.Token;
        }

        private async Task<AuthenticationToken> GenerateTokenAsync(Uri uri)
        {
            var serverInfo = await _arcgis.Server.GetServerInfoAsync(uri, req => req.DisableAuthentication()).ConfigureAwait(false);
            var tokenServicesUrl = serverInfo.AuthInfo?.TokenServicesUrl;
            // When the server information names no token service, the token is asked of the given
            // address itself.
            var portalUri = tokenServicesUrl == null ? uri : new Uri(tokenServicesUrl);
            return await _arcgis.Portal.GenerateTokenAsync(portalUri, req =>
            {
                req.DisableAuthentication();
                req.Username(_credential.UserName);
                req.Password(_credential.Password);
                // Asks for a token tied to the IP address of the requesting machine.
                req.Client(ClientIdType.RequestIp);
            }).ConfigureAwait(false);
        }
    }
}
