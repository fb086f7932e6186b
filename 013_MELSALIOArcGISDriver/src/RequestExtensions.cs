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
            // The credentials are attached to this request only, so other requests the client
            // sends are not affected.
            var authenticator = new PortalCredentialAuthenticator(arcgis, credential);
            request.UseAuthenticator(authenticator);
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
