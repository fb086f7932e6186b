/*
 * Plain data holders for OAuth: the client id and redirect URI used when refreshing, and a cached
 * token with its refresh token, service URL, user name and expiry.
 */
using System;

namespace PelsaVik.Client.Auth.Esri.Authentication
{
    public class OAuthClientInfo
    {
        public string ClientId { get; set; }

        public string RedirectUri { get; set; }
    }

    public class OAuthTokenCredential
    {
        public string Token { get; set; }

        public string OAuthRefreshToken { get; set; }

        public string ServiceUri { get; set; }

        public string UserName { get; set; }

        public DateTime? ExpirationDate { get; set; }
    }
}
