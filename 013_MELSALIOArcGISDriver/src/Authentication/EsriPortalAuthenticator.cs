using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MELSALIO.ArcGIS.Driver.Extensions;
using MELSALIO.ArcGIS.Driver.ResourceObjects;
using MELSALIO.ArcGIS.Driver.Shared;
using PelsaVik.Client.Auth.Esri.Authentication;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.Security;

namespace MELSALIO.ArcGIS.Driver.Authentication
{
    /// <summary>
    /// Gets ArcGIS server tokens through a portal with the stored refresh token. It tracks known
    /// servers and cached credentials per service URL.
    /// </summary>
    public class EsriPortalAuthenticator : IArcGisAuthenticator
    {
        private readonly ConcurrentDictionary<string, OAuthTokenCredential> _credentials =
            new ConcurrentDictionary<string, OAuthTokenCredential>();

        /// <summary>
        /// This list is guarded by _serversLock. Code that enumerates it outside the lock must use
        /// a snapshot.
        /// </summary>
        private readonly List<RegisteredServerInfo> _servers = new List<RegisteredServerInfo>();

        private readonly ReaderWriterLockSlim _serversLock = new ReaderWriterLockSlim();
        private readonly ArcGisClient _arcgisClient;
        private CancellationTokenSource _refreshCancelToken;
        private string _refreshToken;
        private ITenantInfo _tenantInfo;

        public EsriPortalAuthenticator(ArcGisClient arcgisClient, ITenantInfo tenantInfo, string refreshToken)
        {
            _tenantInfo = tenantInfo;
            _refreshToken = refreshToken;
            _arcgisClient = arcgisClient;
        }

        public bool HasRefreshToken => _tenantInfo != null && !string.IsNullOrEmpty(_refreshToken);

        private IReadOnlyCollection<RegisteredServerInfo> GetRegisteredServersSnapshot()
        {
            _serversLock.EnterReadLock();
            try
            {
                // Returning a copy lets callers enumerate without holding the lock while
                // RegisterServer adds servers.
                return _servers.ToList(); //THIS IS A COPY
            }
            finally
            {
                _serversLock.ExitReadLock();
            }
        }
        private RegisteredServerInfo FindRegisteredServer(Func<RegisteredServerInfo, bool> predicate)
        {
            _serversLock.EnterReadLock();
            try
            {
                return _servers
                    .FirstOrDefault(predicate);
            }
            finally
            {
                _serversLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Looks for a cached token for the URL. It matches first on an exact server or owning
        /// system, and otherwise on the server info page at the "rest" root.
        /// </summary>
        public async Task<string> GetCachedToken(Uri url)
        {
            var servers = GetRegisteredServersSnapshot();
            var server = servers.FirstOrDefault(s =>
                s.OwningSystemUri == url.OriginalString ||
                s.ServerUri == url.OriginalString);

            // Discover the server to add it to the registered list
            if (server == null)
            {
                // Cuts the URL just after "rest". A URL without "rest" gives IndexOf -1, so the
                // cut is at 3 characters.
                var urlBase = url.OriginalString.Substring(0, url.OriginalString.IndexOf("rest", StringComparison.OrdinalIgnoreCase)+4)+"/";
                var infoUri = new Uri(new Uri(urlBase), "info?f=json");
                // Drops the query so the path compares equal to ServerUri as RegisterServer stores
                // it.
                var path = $"{infoUri.Scheme}://{infoUri.Authority}{infoUri.AbsolutePath}";
                var discoveredServer = servers.FirstOrDefault(s => s.ServerUri == path);
                if (discoveredServer == null)
                {
                    // the URL doesn't match any server we know of, we don't have a credential at all.
                    return null;
                }
                //discoveredServer can be used to pull credentials, but we need to rename the Server
                server = new RegisteredServerInfo
                {
                    OwningSystemUri = discoveredServer.OwningSystemUri,
                    ServerUri = url.OriginalString
                };
                // The new server is not in the snapshot. The related-server search below still
                // uses the older copy.
                await RegisterServer(server);
            }

            // Find any server that shares our owning system : they are related
            var relatedServers = servers
                .Where(s =>
                    s.OwningSystemUri == server.OwningSystemUri);

            var credentialList = new List<OAuthTokenCredential>();

            // A credential applies when its URL shares the origin of a related server and lies
            // under that server's path.
            foreach (var relatedServer in relatedServers)
            {
                credentialList.AddRange(_credentials
                    .Where(c => CanBeUsed(relatedServer, c.Key))
                    .Select(c => c.Value));
            }

            // When several credentials match, the first one found is used and the order is not
            // defined.
            return credentialList.FirstOrDefault()?.Token;
        }

        /// <summary>
        ///     This allows searching for client info in parent server pages
        /// </summary>
        /// <param name="info">registered server of the parent page</param>
        /// <param name="url">url of the service</param>
        /// <returns></returns>
        internal bool CanBeUsed(RegisteredServerInfo info, string url)
        {
            // Both checks are needed. The origin check keeps the same path on another host from
            // matching.
            return HasSameOrigin(info.ServerUri, url) && IsSubPath(info.ServerUri, url);
        }

        private static bool HasSameOrigin(string url1, string url2)
        {
            var uri1 = new Uri(url1);
            var uri2 = new Uri(url2);
            return uri1.Scheme == uri2.Scheme &&
                   uri1.Host == uri2.Host &&
                   uri1.Port == uri2.Port;
        }

        private static bool IsSubPath(string url1, string url2)
        {
            var uri1 = new Uri(url1);
            var uri2 = new Uri(url2);
            var parent = uri1.AbsolutePath;
            // A trailing slash is added to both paths, so "/rest" does not match "/restricted".
            if (!parent.EndsWith("/"))
            {
                parent += "/";
            }

            var child = uri2.AbsolutePath;
            if (!child.EndsWith("/"))
            {
                child += "/";
            }

            return child.StartsWith(parent);
        }

        /// <summary>
        ///     Fetches a new token from a given Secure ArcGIS Site url, registers the token, and returns it.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public async Task<string> AuthenticateAsync(Uri uri)
        {
            //
            // Get the Server Info for the requested Uri
            //  1.  Register it as a Server (it's a url and we can use it for name matching)
            //  2.  Route to the Auth endpoint for getting a Token
            //        POST f=json&token=&serverUrl= to reach an Auth Endpoint that can give us the final Token we need
            //
            var basePath = uri.OriginalString.Substring(0, uri.OriginalString.IndexOf("rest", StringComparison.OrdinalIgnoreCase)+4)+"/";
            // Builds the server info endpoint at the "rest" root. It is registered so later URLs
            // under this server can be matched.
            var infoUri = new Uri(new Uri(basePath), "info?f=json");
            var serverInfoContent = await _arcgisClient.AuthenticationService.GetServerInfoAsync(uri.OriginalString);
            var serverInfo = serverInfoContent.ToObject<ServerInfo>();

            // Errors come back in the JSON body, so each response is checked for "error".
            var error = serverInfoContent["error"];
            if (error != null)
            {
                throw new ArcGisException(error.ToObject<Error>(), uri, serverInfoContent);
            }

            var ownerServerInfo = new RegisteredServerInfo
            {
                OwningSystemUri = serverInfo.OwningSystemUrl,
                ServerUri = infoUri.OriginalString
            };
            await RegisterServer(ownerServerInfo);

            var tokenUrl = serverInfoContent["authInfo"]?["tokenServicesUrl"]?.Value<string>();

            // Without a token service the server cannot issue tokens, so authentication stops
            // here.
            if (tokenUrl == null)
                throw new Exception();

            // Register URL as a 'Server uri' even if it's a service within the server
            var thisServerInfo = new RegisteredServerInfo
            {
                OwningSystemUri = serverInfo.OwningSystemUrl,
                ServerUri = uri.OriginalString
            };

            //The server here is one of us
            await RegisterServer(thisServerInfo);

            var token = string.Empty;
            // A portal token is used only when a refresh token exists. Without one, an empty token
            // is posted.
            if (!string.IsNullOrEmpty(_refreshToken))
            {
                // This isn't an OAuth server, it's a portal
                ServiceResource portalService = _tenantInfo.Services.FirstOrDefault(service => service.Name.StartsWith("ESRI-Portal"));
                if (portalService != null)
                {
                    // The refresh-token-backed portal token is sent only to a token service hosted
                    // on the portal's origin.
                    if (!HasSameOrigin(portalService.Url.OriginalString, tokenUrl))
                        throw new InvalidOperationException($"Token service {tokenUrl} is not hosted by the portal.");

                    var oAuthCredential = new OAuthTokenCredential
                    {
                        ServiceUri = portalService.Url.OriginalString,
                        OAuthRefreshToken = _refreshToken
                    };

                    // A credential already cached for the portal is reused. Otherwise RegisterCredential
                    // may trim ServiceUri before the refresh URL is built from it.
                    if (_credentials.TryGetValue(NormaliseServiceUri(oAuthCredential.ServiceUri), out var cachedCredential))
                        oAuthCredential = cachedCredential;
                    else
                        RegisterCredential(oAuthCredential);

                    // A new credential has no token, so the first call always refreshes. An expired
                    // token is refreshed as well.
                    if (oAuthCredential.Token == null || oAuthCredential.ExpirationDate <= DateTime.UtcNow)
                    {
                        var clientInfo = new OAuthClientInfo
                        {
                            ClientId = portalService.Auth0AppClientId,
                            RedirectUri = $"{_tenantInfo.Auth0Domain}mobile"
                        };

                        await RefreshTokenAsync(oAuthCredential, clientInfo);
                    }

                    token = oAuthCredential.Token;
                }
            }

            var response = await (await _arcgisClient.Http.PostAsync(
                tokenUrl,
                new ArcGisFormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["f"] = "json",
                    ["token"] = token,
                    ["serverUrl"] = uri.OriginalString
                })))
                .ReadContentAsync<JToken>()
                .ConfigureAwait(false);
            

            error = response["error"];
            if (error != null)
            {
                throw new ArcGisException(error.ToObject<Error>(), uri, response);
            }
            
            var newCredential = new OAuthTokenCredential
            {
                Token = response["token"].Value<string>(),
                ServiceUri = uri.OriginalString
            };

            RegisterCredential(newCredential);

            // The token is also cached under this service URL for GetCachedToken.
            return response["token"].Value<string>();
        }
        /// <summary>
        /// Fetch the owning system for this site if it is unknown and then store this server
        /// </summary>
        /// <returns></returns>
        private async Task<RegisteredServerInfo> RegisterServer(RegisteredServerInfo info)
        {
            // Registration is idempotent by ServerUri, and the first entry wins. The check and the
            // add are not atomic, so concurrent calls can add duplicates.
            var existing = FindRegisteredServer(s => s.ServerUri == info.ServerUri);
            if (existing != null) return existing;

            if (info.OwningSystemUri == null)
            {
                // Call the server's info and look for its owning system
                var serverInfoContent = await _arcgisClient.AuthenticationService.GetServerInfoAsync(info.ServerUri);
                var serverInfo = serverInfoContent.ToObject<ServerInfo>();
                info.OwningSystemUri = serverInfo.OwningSystemUrl;
            }

            //We trim off any extra path parts (like '/sharing')
            var uriPieces = new Uri(info.ServerUri);
            // Keeps scheme, authority and path and drops the query. For example, ".../info?f=json"
            // becomes ".../info".
            var materialUri = $"{uriPieces.Scheme}://{uriPieces.Authority}{uriPieces.AbsolutePath}";
            info.ServerUri = materialUri;

            _serversLock.EnterWriteLock();
            try
            {
                _servers.Add(info);
            }
            finally
            {
                _serversLock.ExitWriteLock();
            }

            return info;
        }

        public void RegisterCredential(OAuthTokenCredential credential)
        {
            // Keys are trimmed, and lookups use the trimmed key. An existing entry is updated in
            // place, so references held elsewhere see the change.
            var materialUri = NormaliseServiceUri(credential.ServiceUri);
            if (!_credentials.TryGetValue(materialUri, out var inCache))
            {
                credential.ServiceUri = materialUri;

                _credentials.TryAdd(credential.ServiceUri, credential);
            }
            else
            {
                inCache.OAuthRefreshToken = credential.OAuthRefreshToken;
                inCache.Token = credential.Token;
                inCache.ExpirationDate = credential.ExpirationDate;
                inCache.UserName = credential.UserName;
            }
        }

        //We trim off any extra path parts (like '/sharing')
        private static string NormaliseServiceUri(string url)
        {
            var uri = new Uri(url);
            return $"{uri.Scheme}://{uri.Authority}{uri.AbsolutePath}";
        }

        public void RemoveCredential(OAuthTokenCredential credential)
        {
            _credentials.TryRemove(credential.ServiceUri, out _);
        }

        /// <summary>
        ///     Use the Refresh Token to retrieve a new Access Token.
        ///     This is only necessary when trying to retrieve/use data after an AccessToken has already expired.
        /// </summary>
        /// <returns></returns>
        public async Task RefreshTokenAsync(OAuthTokenCredential oAuthTokenCredential, OAuthClientInfo oAuthClientInfo = null)
        {
            var refreshUrl = oAuthTokenCredential.ServiceUri.Substring(0,
                                 oAuthTokenCredential.ServiceUri.IndexOf("sharing",
                                     StringComparison.OrdinalIgnoreCase) +
                                 7) + "/oauth2/token"; // Can't use ArcGisUriBuilder for non-arcgis
            // The refresh token is only ever posted over https.
            refreshUrl = refreshUrl.Replace("http:", "https:");
            var info = FindRegisteredServer(s => s.ServerUri == oAuthTokenCredential.ServiceUri);
            if (info == null)
            {
                info = await RegisterServer(new RegisteredServerInfo
                {
                    ServerUri = oAuthTokenCredential.ServiceUri,
                    OAuthClientInfo = oAuthClientInfo
                });
            }

            var response = await (await _arcgisClient.Http.PostAsync(
                refreshUrl,
                new ArcGisFormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["client_id"] = info.OAuthClientInfo.ClientId,
                    ["grant_type"] = "refresh_token",
                    ["refresh_token"] = _refreshToken
                })))
                .ReadContentAsync<JToken>()
                .ConfigureAwait(false);

            var error = response["error"];
            if (error != null)
            {
                throw new ArcGisException(error.ToObject<Error>(), new Uri(refreshUrl), response);
            }

            oAuthTokenCredential.OAuthRefreshToken = _refreshToken;
            oAuthTokenCredential.Token = response["access_token"].Value<string>();
            // Expiry is set from local UTC time plus expires_in seconds.
            oAuthTokenCredential.ExpirationDate = DateTime.UtcNow +
                                                  TimeSpan.FromSeconds(response["expires_in"].Value<int>());
            oAuthTokenCredential.UserName = response["username"].Value<string>();

            // Start the automatic token refresh that updates the token
            StartRefreshTimer(oAuthTokenCredential);
        }

        /// <summary>
        /// Checks once a minute and refreshes once fewer than 1.5 minutes remain. For a 7200 second
        /// token, that is about 118 minutes after issue.
        /// </summary>
        private async void StartRefreshTimer(OAuthTokenCredential oAuthTokenCredential)
        {
            // Replaces the shared source and cancels the previous loop, so only the latest loop runs.
            var refreshCancelToken = new CancellationTokenSource();
            var previousCancelToken = Interlocked.Exchange(ref _refreshCancelToken, refreshCancelToken);
            previousCancelToken?.Cancel();
            previousCancelToken?.Dispose();
            var cancellationToken = refreshCancelToken.Token;
            while (oAuthTokenCredential.ExpirationDate.HasValue &&
                   DateTime.UtcNow < oAuthTokenCredential.ExpirationDate.Value.Subtract(TimeSpan.FromMinutes(1.5)))
            {
                try
                {
                    await Task.Delay(TimeSpan.FromMinutes(1), cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Refresh shortly before the token runs out
            try
            {
                await RefreshTokenAsync(oAuthTokenCredential);
            }
            catch (Exception)
            {
                // A failed scheduled refresh ends this loop; the next authentication refreshes the
                // token once it has expired.
            }
        }

        /// <summary>
        /// Cancels the pending delay when this object is collected.
        /// </summary>
        ~EsriPortalAuthenticator()
        {
            _refreshCancelToken?.Cancel();
        }
    }
}
