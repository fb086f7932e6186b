/*
 * Authenticator for access without credentials: every cached lookup and every authentication
 * completes at once with a null token.
 */
using System;
using System.Threading.Tasks;

namespace MELSALIO.ArcGIS.Driver.Authentication
{
    public class NullAuthenticator : IArcGisAuthenticator
    {
        /// <summary>
        /// Holds no state, so one instance can be shared.
        /// </summary>
        public static IArcGisAuthenticator SharedInstance { get; } = new NullAuthenticator();
        public Task<string> GetCachedToken(Uri url)
        {
            return Task.FromResult((string) null);
        }

        public Task<string> AuthenticateAsync(Uri uri)
        {
            return Task.FromResult((string) null);
        }
    }
}
