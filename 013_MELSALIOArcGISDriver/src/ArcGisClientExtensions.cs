using MELSALIO.ArcGIS.Driver.Authentication;
using System.Net;

namespace MELSALIO.ArcGIS.Driver
{
    public static class ArcGisClientExtensions
    {
        /// <summary>Adds credentials to all requests that are executed via <paramref name="arcgis"/>.</summary>
        /// <param name="arcgis">The client whose authenticator will be modified.</param>
        /// <param name="credential">The username/password to use.</param>
        public static ArcGisClient UsePortalCredentials(this ArcGisClient arcgis, NetworkCredential credential)
        {
            // The authenticator is set on the client, so it applies to every request sent through
            // it; the same client is returned to allow chaining.
            PortalCredentialAuthenticator authenticator = new PortalCredentialAuthenticator(arcgis, credential);
            arcgis.UseAuthenticator(authenticator);
            return arcgis;
        }
    }
}
