using System.Net;
using MELSALIO.ArcGIS.Driver.Authentication;

namespace MELSALIO.ArcGIS.Driver
{
    /// <summary>Extensions specific to requests.</summary>
    public static class RequestExtensions
    {
        /// <summary>Authenticate a request.</summary>
        public static T UsePortalCredentials<T>(this T request, ArcGisClient arcgis, NetworkCredential credential) where T : Request
        {
            // The credentials are attached to the client, not to this request, so they affect
            // every request that client sends.
            var authenticator = new PortalCredentialAuthenticator(arcgis, credential);
            arcgis.UseAuthenticator(authenticator);
            return request;
        }

        /// <summary>Enable anonymous requests.</summary>
        public static T DisableAuthentication<T>(this T request) where T : Request
        {
            // Replaces only this request's authenticator with the shared no-op one, allowing
            // anonymous calls.
            request.UseAuthenticator(NullAuthenticator.SharedInstance);
            return request;
        }
    }
}
